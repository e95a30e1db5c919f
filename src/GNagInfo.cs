using System;
using System.Text;

namespace GNag {
    public static class GNagInfo 
    {

        /*PROGRAM_VERSION IS NOT THE PROGRAM VERSION
         * IT IS THE VERSION OF THIS BUILD
         * USE getTime()
         */
        public const uint PROGRAM_VERSION = 2009081000;
        /// <summary>
        /// The file must start with the line "GNag Version Info", then the definition version, then
        /// the program build, one per line.
        /// </summary>
        public const string VERSION_URL = "http://gnag.example/updates/version.txt";
        public const string DEFINITION_URL = "http://gnag.example/updates/GNagDefs.xml";
        /// <summary>
        /// Relative name, so it resolves against the current working directory, not the program
        /// folder.
        /// </summary>
        public const string KNOWN_DEFINITION_FILE_NAME = "GNagDefs.xml";
        public const string FOUND_DEFINITION_FILE_NAME = "GNagFoundDefs.xml";
        public const string VERSION_LABEL = "1.0";

        public static string COPYRIGHT = "Copyright ©2009 Jane Doe <jane.doe@mail.example>.\nAll rights reserved.\nAll trademarks and registered trademarks are the property of their respective owners.\n\nGNag is free software: you can redistribute it and/or modify\nit under the terms of the GNU General Public License as published by\nthe Free Software Foundation, either version 3 of the License, or\n(at your option) any later version.\nGNag is distributed in the hope that it will be useful,\nbut WITHOUT ANY WARRANTY; without even the implied warranty of\nMERCHANTABILITY or FITNESS FOR A PARTICULAR PURPOSE.  See the\nGNU General Public License for more details.\nYou should have received a copy of the GNU General Public License\nalong with GNag.  If not, see <http://www.gnu.org/licenses/>.\n\nThe writer of this program is not affiliated with any of the publishers\nor developers who make the applications supported by this program";

        /// <summary>
        /// Written as the XML comment heading the known definitions file, so it must never contain
        /// "--" or end with '-', which XmlTextWriter.WriteComment rejects.
        /// </summary>
        public static string DEFCOM = COPYRIGHT +
                                          "\n\nThe writer of GNag will remove any definition for any application at the\nrequest of its developer or publisher as soon as possible.\n" +
                                          "\nVisit the GNag project online at <http://gnag.example/projects/gnag/>\n";
        public static string ABOUT = "GNag " + VERSION_LABEL + "\nProgram Build:       " + PROGRAM_VERSION + "\n" + COPYRIGHT + "\n\nGNag has the potential to damage your system, USE AT YOUR OWN RISK" +
                                     "\n\nBy using GNag, the user agrees that he or she has read the EULA of the\nsupported application in his or her region and has verified that his or her\nvoluntary use of GNag does not violate the EULA.  If the use of GNag\nviolates the EULA of a supported application in his or her region,\nabstain from using it for that particular supported application.  The\nwriter of GNag is not responsible for the changes that users make to their\nsystem or applications by using GNag and it is up to the end user to\ndetermine if it is within the bounds of the EULA of the application\ndistributed in their region to make such changes.\n" +
                                     "\nThe writer of GNag will remove any definition for any application at the\nrequest of its developer or publisher as soon as possible.\n" +
                                     "\nVisit the GNag project online at <http://gnag.example/projects/gnag/>" +
                                     "\nDiscuss GNag online at <http://forum.gnag.example/thread/1>\n";

        /// <summary>
        /// Builds the current local time as the digits yyyyMMddHH. For example, month 3, day 7,
        /// hour 9 append 030709 to the year. Padding every field to two digits keeps later times
        /// numerically larger.
        /// </summary>
        public static uint getTime() {
            StringBuilder t = new StringBuilder(DateTime.Now.Year.ToString());
            if (DateTime.Now.Month < 10) {
                t.Append("0" + DateTime.Now.Month);
            } else {
                t.Append(DateTime.Now.Month);
            }

            if (DateTime.Now.Day < 10) {
                t.Append("0" + DateTime.Now.Day);
            } else {
                t.Append(DateTime.Now.Day);
            }

            if (DateTime.Now.Hour < 10) {
                t.Append("0" + DateTime.Now.Hour);
            } else {
                t.Append(DateTime.Now.Hour);
            }

            // Ten digits fit a uint only while the year is at most 4294; past that, Parse throws
            // OverflowException.
            return uint.Parse(t.ToString());
        }
  }
}
