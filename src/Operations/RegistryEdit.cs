using System;
using System.Xml;
using Microsoft.Win32;
using GNag.Enumerations;
using GNag.Interface;

namespace GNag.Operations {
    /// <summary>
    /// One registry change that setBlock applies (true) or undoes (false). SubKey is stored in the
    /// base target field.
    /// </summary>
    public class RegistryEdit : Base {
        private RegistryBaseCodes registryBaseCode;
        private RegistryOperationCodes registryOperationCode;
        private string valueName;

        public RegistryBaseCodes RegistryBaseCode {
            get {
                return registryBaseCode;
            }
            set {
                registryBaseCode = value;
            }
        }

        public RegistryOperationCodes RegistryOperationCode {
            get {
                return registryOperationCode;
            }
            set {
                registryOperationCode = value;
            }
        }

        public string SubKey {
            get {
                return target;
            }
            set {
                target = value;
            }
        }

        private string value;

        public string Value {
            get {
                return value;
            }
            set {
                this.value = value;
            }
        }

        public string ValueName {
            get {
                return valueName;
            }
            set {
                valueName = value;
            }
        }

        /// <summary>
        /// Filled by Replace when applying and used to restore on undo. It is saved by writeXML, so
        /// undo works in a later run.
        /// </summary>
        private string backupValue;

        public string BackupValue {
            get {
                return backupValue;
            }
            set {
                backupValue = value;
            }
        }

        public override string ToString() {
            return registryBaseCode+"/"+base.ToString() + "/" + valueName;
        }

        public RegistryEdit(string inSubKey, RegistryBaseCodes inRegistryBaseCode, RegistryOperationCodes inRegistryOperationCode, string inRegValueName, string inRegNewValue, string inRegOldValue) : base(inSubKey) {
            registryBaseCode = inRegistryBaseCode;
            registryOperationCode = inRegistryOperationCode;
            valueName = inRegValueName;
            value = inRegNewValue;
            backupValue = inRegOldValue;
        }

        public RegistryEdit(XmlTextReader inFile) : base(inFile) { }

        public override bool setBlock(string location, bool setBlock) {
            RegistryKey key = null;
            bool success = true;

            try {
                // Overwritten by the switch; the default case catches values cast outside the
                // enum.
                key = Registry.LocalMachine;

                switch (registryBaseCode) {
                    case RegistryBaseCodes.CLASSESROOT: key = Registry.ClassesRoot; break;
                    case RegistryBaseCodes.CURRENTCONFIG: key = Registry.CurrentConfig; break;
                    case RegistryBaseCodes.CURRENTUSER: key = Registry.CurrentUser; break;
                    case RegistryBaseCodes.DYNDATA: key = Registry.DynData; break;
                    case RegistryBaseCodes.LOCALMACHINE: key = Registry.LocalMachine; break;
                    case RegistryBaseCodes.PERFORMANCEDATA: key = Registry.PerformanceData; break;
                    case RegistryBaseCodes.USERS: key = Registry.Users; break;
                    default: Error.throwError(ErrorCodes.REGBASE); return false;
                }

                if (setBlock) {
                    if (key != null) {
                        switch (registryOperationCode) {
                            case RegistryOperationCodes.Create:
                                // Creates any missing part of the path before the value is
                                // written.
                                key.CreateSubKey(SubKey);
                                key = key.OpenSubKey(SubKey, true);
                                key.SetValue(valueName, value);
                                break;
                            case RegistryOperationCodes.Delete:
                                // A missing SubKey gives null here, so the next call throws and is
                                // reported as REGEDIT.
                                key = key.OpenSubKey(SubKey, true);
                                // false: no error when the value is already absent.
                                key.DeleteValue(valueName, false);
                                break;
                            case RegistryOperationCodes.Replace:
                                key = key.OpenSubKey(SubKey, true);
                                // Keeps the old text, or "" when the value is absent. A non-string
                                // value makes the cast throw, reported as REGEDIT.
                                backupValue = (string)key.GetValue(valueName, "");
                                key.SetValue(valueName, value);
                                break;
                            case RegistryOperationCodes.Append:
                                key = key.OpenSubKey(SubKey, true);
                                // Joined with one space. For example, "a" plus "b" gives "a b";
                                // the undo relies on that space.
                                key.SetValue(valueName, ((string)key.GetValue(valueName, "")) + " " + value);
                                break;
                            default: success = false; Error.throwError(ErrorCodes.REGOP); break;
                        }
                        key.Close();
                        return success;
                    } else {
                        return false;
                    }
                } else {
                    if (key != null) {
                        // Undoing Delete must work even when the subkey is gone, so it is created.
                        // Every other undo needs the subkey to exist.
                        key = registryOperationCode == RegistryOperationCodes.Delete ? key.CreateSubKey(SubKey) : key.OpenSubKey(SubKey, true);

                        switch (registryOperationCode) {
                            // Throws when the value is absent, reported as REGEDIT.
                            case RegistryOperationCodes.Create: key.DeleteValue(valueName); break;
                            // For Delete entries, Value holds the data to put back.
                            case RegistryOperationCodes.Delete: key.SetValue(valueName, value); break;
                            case RegistryOperationCodes.Replace: key.SetValue(valueName, backupValue); break;
                            // Cuts from the space before the first occurrence of value to the end.
                            // For example, "a b" with "b" gives "a", and any text after value is
                            // dropped too. If value is absent or starts the string, the length
                            // goes negative and Substring throws, reported as REGEDIT.
                            case RegistryOperationCodes.Append: key.SetValue(valueName, key.GetValue(valueName).ToString().Substring(0, key.GetValue(valueName).ToString().IndexOf(value) - 1)); break;
                            default: success = false; Error.throwError(ErrorCodes.REGOP); break;
                        }
                        key.Close();
                        return success;
                    } else {
                        return false;
                    }
                }
            } catch (Exception exp) {
                Error.throwError(ErrorCodes.REGEDIT, exp);
                if (key != null) {
                    key.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// Calls setBlock only when the current state differs from correctStatus (true means
        /// applied). Returns true when nothing needed changing.
        /// </summary>
        public override bool checkStatus(string location, bool correctStatus) {
            RegistryKey key = null;
            bool success = true;
            bool shouldReplace;

            try {
                key = Registry.LocalMachine;

                switch (registryBaseCode) {
                    case RegistryBaseCodes.CLASSESROOT: key = Registry.ClassesRoot; break;
                    case RegistryBaseCodes.CURRENTCONFIG: key = Registry.CurrentConfig; break;
                    case RegistryBaseCodes.CURRENTUSER: key = Registry.CurrentUser; break;
                    case RegistryBaseCodes.DYNDATA: key = Registry.DynData; break;
                    case RegistryBaseCodes.LOCALMACHINE: key = Registry.LocalMachine; break;
                    case RegistryBaseCodes.PERFORMANCEDATA: key = Registry.PerformanceData; break;
                    case RegistryBaseCodes.USERS: key = Registry.Users; break;
                    default: Error.throwError(ErrorCodes.REGBASE); return false;
                }

                switch (registryOperationCode) {
                    case RegistryOperationCodes.Create:
                        key = key.OpenSubKey(SubKey, true);

                        // A missing subkey can only be fixed by applying; undoing then reports
                        // NOREG.
                        if (correctStatus && key == null) {
                            success = setBlock(location, true);
                        } else if (key != null) {
                            shouldReplace = false;

                            foreach (string keyValueName in key.GetValueNames()) {
                                if (keyValueName.Equals(valueName)) {
                                    shouldReplace = true;
                                    break;
                                }
                            }

                            // Here, the value name being present means applied.
                            if (shouldReplace != correctStatus) {
                                success = setBlock(location, correctStatus);
                            }
                        } else {
                            success = false;
                            Error.throwError(ErrorCodes.NOREG);
                        }
                        break;

                    // Applied means the value is absent, so finding it while correctStatus is true
                    // calls for applying.
                    case RegistryOperationCodes.Delete:
                        key = key.OpenSubKey(SubKey, true);

                        if (key != null) {
                            shouldReplace = false;

                            foreach (string keyValueName in key.GetValueNames()) {
                                if (keyValueName.Equals(valueName)) {
                                    shouldReplace = true;
                                    break;
                                }
                            }

                            if (shouldReplace == correctStatus) {
                                success = setBlock(location, correctStatus);
                            }
                        } else if (!correctStatus && key == null) {
                            success = setBlock(location, false);
                        } else {
                            success = false;
                            Error.throwError(ErrorCodes.NOREG);
                        }
                        break;

                    case RegistryOperationCodes.Replace:
                        key = key.OpenSubKey(SubKey, true);

                        if (correctStatus && key != null) {
                            foreach (string keyValueName in key.GetValueNames()) {
                                // Applied means the value equals Value. Only string data can
                                // compare equal, and an absent ValueName changes nothing and
                                // returns true.
                                if (keyValueName.Equals(valueName) && !key.GetValue(keyValueName).Equals(value)) {
                                    success = setBlock(location, true);
                                    break;
                                }
                            }
                        } else if (!correctStatus && key != null) {
                            foreach (string keyValueName in key.GetValueNames()) {
                                if (keyValueName.Equals(valueName) && key.GetValue(keyValueName).Equals(value)) {
                                    success = setBlock(location, false);
                                    break;
                                }
                            }
                        } else {
                            success = false;
                            Error.throwError(ErrorCodes.NOREG);
                        }
                        break;

                    case RegistryOperationCodes.Append:
                        key = key.OpenSubKey(SubKey, true);

                        if (correctStatus && key != null) {
                            foreach (string keyValueName in key.GetValueNames()) {
                                // Applied means the text contains Value anywhere, not only at the
                                // end.
                                if (keyValueName.Equals(ValueName) && !key.GetValue(keyValueName).ToString().Contains(value)) {
                                    success = setBlock(location, true);
                                    break;
                                }
                            }
                        } else if (!correctStatus && key != null) {
                            foreach (string keyValueName in key.GetValueNames()) {
                                if (keyValueName.Equals(ValueName) && key.GetValue(keyValueName).ToString().Contains(value)) {
                                    success = setBlock(location, false);
                                    break;
                                }
                            }
                        } else {
                            success = false;
                            Error.throwError(ErrorCodes.NOREG);
                        }
                        break;

                    default: success = false; Error.throwError(ErrorCodes.REGOP); break;
                }

                // This is the subkey opened above; setBlock opens and closes its own keys.
                if (key != null) {
                    key.Close();
                }
                return success;
            } catch (Exception exp) {
                Error.throwError(ErrorCodes.REGEDIT, exp);
                if (key != null) {
                    key.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// A missing Base or Type makes Enum.Parse throw. Names are case-sensitive and must match
        /// what writeXML writes.
        /// </summary>
        public override void readXML(XmlTextReader inFile) {
            target = inFile.GetAttribute("SubKey");
            registryBaseCode = (RegistryBaseCodes)Enum.Parse(typeof(RegistryBaseCodes), inFile.GetAttribute("Base"));
            registryOperationCode = (RegistryOperationCodes)Enum.Parse(typeof(RegistryOperationCodes), inFile.GetAttribute("Type"));
            valueName = inFile.GetAttribute("Value_Name");
            value = inFile.GetAttribute("Value");
            backupValue = inFile.GetAttribute("Backup_Value");
        }

        public override void writeXML(XmlTextWriter outFile) {
            // Attribute names must stay in step with readXML.
            outFile.WriteStartElement("Registry");
            outFile.WriteAttributeString("SubKey", SubKey);
            outFile.WriteAttributeString("Base", registryBaseCode.ToString());
            outFile.WriteAttributeString("Type", registryOperationCode.ToString());
            outFile.WriteAttributeString("Value_Name", valueName);
            outFile.WriteAttributeString("Value", value);
            outFile.WriteAttributeString("Backup_Value", backupValue);
            outFile.WriteEndElement();
        }
    }
}
