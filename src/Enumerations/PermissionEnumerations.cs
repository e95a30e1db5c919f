namespace GNag.Enumerations {
    /// <summary>
    /// Values here run 0, 1, 2 and are not the FileSystemRights bit flags, so convert by name.
    /// </summary>
    public enum PermissionCodes {
        ListDirectory, ReadData, WriteData, CreateFiles, CreateDirectories, AppendData, // File System Rights,
        ReadExtendedAttributes, WriteExtendedAttributes, Traverse, ExecuteFile, DeleteSubdirectoriesAndFiles, ReadAttributes, WriteAttributes, Write, Delete, //Generic File System Rights
        ReadPermissions, Read, ReadAndExecute, Modify, ChangePermissions, TakeOwnership, Synchronize, FullControl // Rights
    }
}
