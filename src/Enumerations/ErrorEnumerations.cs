namespace GNag.Enumerations {
    /// <summary>
    /// Passed to Error.throwError to say which stage of the program failed.
    /// </summary>
    public enum ErrorCodes {
        DEFLOAD, DEFDEFORM, DEFSAVE, //definition manager codes
        CONNECT, UPDATE, //update codes
        REGBASE, REGOP, REGEDIT, //registry edit codes
        FILEPERM, MOVEFILE, INCOMP, NOFILE, FILEFAIL, //file system edit codes
        NOREG, COMPFAIL //general edit codes
    };
}
