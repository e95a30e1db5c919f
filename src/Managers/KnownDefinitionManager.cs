using System;
using System.IO;
using System.Net;
using GNag.Enumerations;
using GNag.Interface;

namespace GNag.Managers {
    public class KnownDefinitionManager : DefinitionManager {
        /// <summary>
        /// The header comment is replaced after loading, so a save always writes DEFCOM whatever
        /// the file held.
        /// </summary>
        public KnownDefinitionManager()
            : base(GNagInfo.KNOWN_DEFINITION_FILE_NAME) {
            comment = GNagInfo.DEFCOM;
        }

        //return false if not up to date
        public bool update() {
            UpdateReturnCodes codes = checkForUpdates();

            if (codes.Equals(UpdateReturnCodes.DEFINITION_AND_PROGRAM_UPDATE_NEEDED) || codes.Equals(UpdateReturnCodes.DEFINITION_UPDATE_NEEDED)) {
                updateKnownDefinitions();
                // Reset so loadDefinitions takes the downloaded file's version instead of keeping
                // a higher one.
                version = 0;
                definitions.Clear();
                loadDefinitions();

                // Asks the server again so a download that failed or was stale shows up as false.
                codes = checkForUpdates();

                if (codes.Equals(UpdateReturnCodes.DEFINITION_AND_PROGRAM_UPDATE_NEEDED) || codes.Equals(UpdateReturnCodes.DEFINITION_UPDATE_NEEDED)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Any exception, including a missing line (ReadLine gives null), ends as ERROR after
        /// reporting CONNECT.
        /// </summary>
        public UpdateReturnCodes checkForUpdates() {
            Stream file;
            StreamReader reader;
            UpdateReturnCodes value = UpdateReturnCodes.UP_TO_DATE;

            try {
                WebRequest request = WebRequest.Create(GNagInfo.VERSION_URL);
                WebResponse response = request.GetResponse();
                file = response.GetResponseStream();
                reader = new StreamReader(file);

                if (!reader.ReadLine().Equals("GNag Version Info")) {
                    Error.throwError(ErrorCodes.CONNECT);
                    value = UpdateReturnCodes.ERROR;
                } else {
                    uint serverVersion;

                    // A missing or non-numeric line counts as no update.
                    if (uint.TryParse(reader.ReadLine(), out serverVersion) && serverVersion > version) {
                        value = UpdateReturnCodes.DEFINITION_UPDATE_NEEDED;
                    }

                    if (uint.TryParse(reader.ReadLine(), out serverVersion) && serverVersion > GNagInfo.PROGRAM_VERSION) {
                        if (value.Equals(UpdateReturnCodes.DEFINITION_UPDATE_NEEDED)) {
                            value = UpdateReturnCodes.DEFINITION_AND_PROGRAM_UPDATE_NEEDED;
                        } else {
                            value = UpdateReturnCodes.PROGRAM_UPDATE_NEEDED;
                        }
                    }
                }

                reader.Close();
                file.Close();
            } catch (Exception e) {
                Error.throwError(ErrorCodes.CONNECT, e);
                value = UpdateReturnCodes.ERROR;
            }

            return value;
        }

        /// <summary>
        /// Downloads to a temp file first, so a failed download leaves the known file untouched.
        /// File.Delete does not throw when the file is absent.
        /// </summary>
        private bool updateKnownDefinitions() {
            WebClient client;
            string tempFile = Path.GetTempFileName();

            try {
                client = new WebClient();
                client.DownloadFile(GNagInfo.DEFINITION_URL, tempFile);
                File.Delete(GNagInfo.KNOWN_DEFINITION_FILE_NAME);
                File.Move(tempFile, GNagInfo.KNOWN_DEFINITION_FILE_NAME);
                return true;
            } catch (Exception e) {
                Error.throwError(ErrorCodes.CONNECT, e);
                return false;
            }
        }
    }
}
