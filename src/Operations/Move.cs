/*
 * Blocks a file by moving it from its target path to a destination path and unblocks it by moving
 * it back, resolving each path against a location unless that path is marked absolute.
 * setTmpTargetDestination builds both paths and orders them as source and destination for the
 * requested direction, and both setBlock and checkStatus rely on it. checkStatus works out the
 * current state from which path holds the file. The XML methods store the settings as attributes
 * of a Move element.
 */
using System;
using System.Xml;
using System.IO;
using GNag.Enumerations;
using GNag.Interface;

namespace GNag.Operations {
	/// <summary>
	/// Performs a file move on a Definition target.
	/// </summary>
	public class Move : Base {
		protected string destination;
		protected bool destinationAbsolute;
		protected bool id;
		protected bool targetAbsolute;
		
		public string Destination {
			get { return destination;}
			set { destination = value.Replace('\\', '/');}
		}
		public bool DestinationAbsolute {
			get { return destinationAbsolute;}
			set { destinationAbsolute = value;}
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
		
		public Move(string inTarget, bool inTargetAbsolute, string inDestination, bool inDestinationAbsolute, bool inID)
			:base(inTarget.Replace('\\', '/')){
			targetAbsolute = inTargetAbsolute;
			Destination = inDestination;
			destinationAbsolute = inDestinationAbsolute;
			id = inID;
		}
		public Move(XmlTextReader inFile):base(inFile){}
		
		public override bool setBlock(string location, bool setBlock) {
			try {
				// If this definiton is blocked move the file to its new location
				// Else move the file from its new location to its original location
				string tmpTarget = "", tmpDestination = "";
				setTmpTargetDestination(ref tmpTarget, ref tmpDestination, location, setBlock);
				// GetParent returns null for a root path; otherwise any missing parent folders of
				// the destination are created so that File.Move does not fail on them.
				if(Directory.GetParent(tmpDestination) != null
				   && !Directory.Exists(Directory.GetParent(tmpDestination).ToString())) {
					Directory.CreateDirectory(Directory.GetParent(tmpDestination).ToString());
				}
				File.Move(tmpTarget, tmpDestination);
				return true;
			}catch(Exception e){
				Error.throwError(ErrorCodes.MOVEFILE, e);
				return false;
			}
		}
		
		public override bool checkStatus(string location, bool correctStatus) {
			string tmpTarget = "", tmpDestination = "";
			// Passing the inverse of correctStatus makes tmpTarget the path the file should occupy
			// and tmpDestination the path it would leave. For example, when correctStatus is true,
			// tmpTarget is the destination path and tmpDestination is the original target path.
			setTmpTargetDestination(ref tmpTarget, ref tmpDestination, location, !correctStatus);
			if(!File.Exists(tmpTarget) && !File.Exists(tmpDestination)) {
				Error.throwError(ErrorCodes.NOFILE);
				return false;
			} else if(File.Exists(tmpDestination)) {
				return setBlock(location, correctStatus);
			}
			return true;
		}
		
		public override void readXML(XmlTextReader inFile) {
			target = inFile.GetAttribute("Target");
			targetAbsolute = Boolean.Parse(inFile.GetAttribute("Target_Absolute"));
			destination = inFile.GetAttribute("Destination");
			destinationAbsolute = Boolean.Parse(inFile.GetAttribute("Destination_Absolute"));
			id = Boolean.Parse(inFile.GetAttribute("ID"));
		}
		public override void writeXML(XmlTextWriter outFile) {
			outFile.WriteStartElement("Move");
			outFile.WriteAttributeString("Target", target);
			outFile.WriteAttributeString("Target_Absolute", targetAbsolute.ToString());
			outFile.WriteAttributeString("Destination", destination);
			outFile.WriteAttributeString("Destination_Absolute", destinationAbsolute.ToString());
			outFile.WriteAttributeString("ID", id.ToString());
			outFile.WriteEndElement();
		}

		/// <summary>
		/// Sets inTarget and inDestination to realtime paths.
		/// </summary>
		/// <param name="inTarget">The place to store the target path</param>
		/// <param name="inDestination">The place to store the destinatio path</param>
		/// <param name="location">The location the operation will be performed in</param>
		/// <param name="setBlock">Requested state change</param>
		protected void setTmpTargetDestination(ref string inTarget, ref string inDestination,
		                                     string location, bool setBlock) {
			string tmpTargetBase = "";
			string tmpDestinationBase = "";
			// Relative paths are joined to location by plain concatenation, so location
			// "C:/games/" with target "data/a.txt" gives "C:/games/data/a.txt".
			if(!targetAbsolute) {
				tmpTargetBase = location;
			}
			if(!destinationAbsolute) {
				tmpDestinationBase = location;
			}
			string tmpTarget = tmpTargetBase + target;
			string tmpMoveLocation = tmpDestinationBase + destination;
			// Blocking moves the file from target to destination. Unblocking swaps the two so the
			// file goes back to its target path.
			if(setBlock) {
				inTarget = tmpTarget;
				inDestination = tmpMoveLocation;
			} else {
				inTarget = tmpMoveLocation;
				inDestination = tmpTarget;
			}
		}
	}
}
