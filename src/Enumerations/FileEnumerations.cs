namespace GNag.Enumerations {
    /// <summary>
    /// Media file kinds that definitions can act on.
    /// </summary>
    public enum FileTypeCodes {
        BIK, MPG, WMV
    }

    public enum ArchiveCodes {
        ZIP
    }
}
