namespace GNag.Enumerations {
    /// <summary>
    /// Result of checkForUpdates; ERROR means the version file could not be read or had the wrong
    /// header.
    /// </summary>
    public enum UpdateReturnCodes {
        ERROR, UP_TO_DATE, DEFINITION_UPDATE_NEEDED, PROGRAM_UPDATE_NEEDED, DEFINITION_AND_PROGRAM_UPDATE_NEEDED
    }
}
