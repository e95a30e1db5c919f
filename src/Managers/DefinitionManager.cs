using System;
using System.Collections.Generic;
using System.Xml;
using GNag.Enumerations;
using GNag.Interface;
using System.Text;
using System.IO;

namespace GNag.Managers {
    /// <summary>
    /// Holds the Definition list read from and written to one XML file. version is the file version
    /// and never drops during a load.
    /// </summary>
    public class DefinitionManager {
        protected uint version;
        protected List<Definition> definitions;
        protected readonly string DEF_FILE;
        protected string comment;

        public uint Version {
            get {
                return version;
            }
            set {
                version = value;
            }
        }

        public List<Definition> Definitions {
            get {
                return definitions;
            }
            set {
                definitions = value;
            }
        }

        public string Comment {
            get {
                return comment;
            }
            set {
                comment = value;
            }
        }

        /// <summary>
        /// With no file, DEF_FILE stays null, so a load finds nothing and a save reports DEFSAVE.
        /// version starts as the current time stamp.
        /// </summary>
        public DefinitionManager() {
            version = GNagInfo.getTime();
            definitions = new List<Definition>();
        }

        public DefinitionManager(string inDefFile) {
            // Starts at 0 so any version stored in the file is taken.
            version = 0;
            DEF_FILE = inDefFile;
            definitions = new List<Definition>();

            loadDefinitions();
        }

        public override string ToString() {
            StringBuilder s = new StringBuilder("");

            for (int i = 0; i < definitions.Count; i++) {
                s.Append(i + "\t" + definitions[i].Name + '\n');
            }

            return s.ToString();
        }

        /// <summary>
        /// index follows List.BinarySearch: a negative value means not found, and ~index is the
        /// insertion point that keeps the list sorted. An existing entry is replaced only by a
        /// higher version or more dependents, and the replacement keeps the old Blocked setting.
        /// </summary>
        public virtual void addDefinition(Definition inDefinition, int index) {
            if (index < 0) {
                definitions.Insert(~index, inDefinition);
            } else if (definitions[index].Version < inDefinition.Version || definitions[index].Dependents.Count < inDefinition.Dependents.Count) {
                bool blocked = definitions[index].Blocked;
                definitions[index].Blocked = false;
                definitions[index] = inDefinition;
                definitions[index].Blocked = blocked;
            }
        }

        public virtual void saveDefinitions() {
            // Sorting keeps the saved file in order, so a later load yields a sorted list for
            // binary search.
            definitions.Sort();

            try {
                // FileMode.Create truncates any existing file.
                FileStream outBase = new FileStream(DEF_FILE, FileMode.Create);
                XmlTextWriter outFile = new XmlTextWriter(outBase, Encoding.UTF8);

                outFile.WriteStartDocument();
                outFile.WriteComment(comment);
                outFile.WriteStartElement("GNag_Definitions");
                outFile.WriteAttributeString("Version", version.ToString());

                for (int i = 0; i < definitions.Count; i++) {
                    definitions[i].writeXML(outFile);
                }

                outFile.WriteEndElement();
                outFile.WriteEndDocument();

                outBase.Flush();
                outFile.Flush();

                outFile.Close();
                outBase.Close();
            } catch (Exception e) {
                Error.throwError(ErrorCodes.DEFSAVE, e);
            }
        }

        public void loadDefinitions() {
            if (!File.Exists(DEF_FILE)) {
                version = 0;
                return;
            }

            try {
                FileStream inBase = new FileStream(DEF_FILE, FileMode.Open);
                XmlTextReader inFile = new XmlTextReader(inBase);
                inFile.XmlResolver = null;

                // The fixed reads match the layout saveDefinitions writes: declaration, comment,
                // then root element. The writer does not indent, so no whitespace nodes sit
                // between them.
                inFile.Read();
                inFile.Read();
                comment = inFile.Value;
                inFile.Read();

                if (!inFile.NodeType.Equals(XmlNodeType.Element) || !inFile.Name.Equals("GNag_Definitions")) {
                    Error.throwError(ErrorCodes.DEFDEFORM);
                    inFile.Close();
                    inBase.Close();
                }

                uint newVer;
                // A missing or non-numeric Version leaves newVer at 0, so the current version is
                // kept.
                uint.TryParse(inFile.GetAttribute("Version"), out newVer);

                if (newVer > version) {
                    version = uint.Parse(inFile.GetAttribute("Version"));
                }

                // The loop ends at the first non-element node, normally the root end tag. Each
                // Definition must therefore consume its whole element.
                while (inFile.Read() && inFile.NodeType.Equals(XmlNodeType.Element)) {
                    definitions.Add(new Definition(inFile));
                }

                inFile.Close();
                inBase.Close();
            } catch (Exception exp) {
                Error.throwError(ErrorCodes.DEFLOAD, exp);
            }
        }
    }
}
