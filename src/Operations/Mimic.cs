/*
 * Blocks a file by swapping its contents for a bundled placeholder chosen by file type, keeping
 * the original next to it with a ".gnag" suffix, and unblocks it by copying that backup back. The
 * existence of the ".gnag" file is what marks the target as blocked, and checkStatus reads it to
 * decide whether setBlock must run. The XML methods store the four settings as attributes of a
 * Mimic element.
 */
using System;
using System.Xml;
using System.IO;

using GNag.Enumerations;

namespace GNag.Operations {
	class Mimic : Base {
		/// <summary>
		/// Indexed by the integer value of fileTypeCode, so that enum's values must lie in 0 to 2
		/// and match this order.
		/// </summary>
		public static string[] MimicFiles = {"mimic_files/gnag.bik",
			"mimic_files/gnag.mpg","mimic_files/gnag.wmv"};

		private FileTypeCodes fileTypeCode;
		private bool id;
		protected bool targetAbsolute;

		public FileTypeCodes FileTypeCode {
			get { return fileTypeCode;}
			set { fileTypeCode = value;}
		}
		public bool ID {
			get { return id;}
			set { id = value;}
		}
		public override string Target {
			get { return target;}
			set { target = value.Replace('\\', '/');}
		}
		public bool TargetAbsolute {
			get { return targetAbsolute;}
			set { targetAbsolute = value;}
		}

		public Mimic(string inTarget, bool inTargetAbsolute, FileTypeCodes inFileTypeCode, bool inID)
			: base(inTarget.Replace('\\', '/')) {
			targetAbsolute = inTargetAbsolute;
			id = inID;
			fileTypeCode = inFileTypeCode;
		}
		public Mimic(XmlTextReader inFile):base(inFile){}
		
		public override bool setBlock(string location, bool setBlock) {
			// An absolute target ignores location; otherwise location and target are joined by
			// plain concatenation, with no separator added.
			if(targetAbsolute) {
				location = "";
			}
			try {
				string tmpMimicFile = MimicFiles[(int)fileTypeCode];
				if(setBlock) {
					// File.Replace uses up its source file, so a temporary copy of the placeholder
					// is made first to keep the bundled file in place.
					File.Copy(tmpMimicFile, tmpMimicFile + "2");
					File.Replace(tmpMimicFile + "2", location + target, location + target + ".gnag");
				} else {
					File.Copy(location + target + ".gnag", location + target, true);
					File.Delete(location + target + ".gnag");
				}
			} catch(Exception e) {
				Interface.Error.throwError(ErrorCodes.MOVEFILE, e);
				return false;
			}
			return true;
		}

		public override bool checkStatus(string location, bool correctStatus) {
			if(targetAbsolute) {
				location = "";
			}
			if(!File.Exists(location + target) && !File.Exists(location + target + ".gnag")) {
				Interface.Error.throwError(ErrorCodes.NOFILE);
				return false;
			}
			// The target is already in the wanted state when the backup's existence matches
			// correctStatus; otherwise setBlock is run to reach that state and its result is
			// returned.
			return correctStatus == File.Exists(location + target + ".gnag")
				|| setBlock(location, correctStatus);
		}

		public override void readXML(XmlTextReader inFile) {
			target = inFile.GetAttribute("Target");
			targetAbsolute = Boolean.Parse(inFile.GetAttribute("Target_Absolute"));
			fileTypeCode = (FileTypeCodes) Enum.Parse(typeof(FileTypeCodes), inFile.GetAttribute("Type"));
			id = Boolean.Parse(inFile.GetAttribute("ID"));
		}
		public override void writeXML(XmlTextWriter outFile) {
			outFile.WriteStartElement("Mimic");
			outFile.WriteAttributeString("Target", target);
			outFile.WriteAttributeString("Target_Absolute", targetAbsolute.ToString());
			outFile.WriteAttributeString("Type", fileTypeCode.ToString());
			outFile.WriteAttributeString("ID", id.ToString());
			outFile.WriteEndElement();
		}
	}
}
