namespace GNag.Enumerations {
    /// <summary>
    /// Each base is mapped to a Registry root key in RegistryEdit.
    /// </summary>
    public enum RegistryBaseCodes {
        CLASSESROOT, CURRENTCONFIG, CURRENTUSER, DYNDATA, LOCALMACHINE, PERFORMANCEDATA, USERS
    }

    public enum RegistryOperationCodes {
        Create, Delete, Replace, Append
    }
}
