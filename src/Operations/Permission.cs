/*
 * Blocks access to a file by adding or removing a Deny rule for one account and one file-system
 * right in its access control list. The path is location plus target, or target alone when marked
 * absolute. checkStatus reads the file's current rules and calls setBlock only when they disagree
 * with the wanted state. Both methods report failures through the error dialog and return false.
 * The five fields round-trip as attributes of a Permission element.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Xml;
using GNag.Interface;
using PermissionCodes = GNag.Enumerations.PermissionCodes;
using ErrorCodes = GNag.Enumerations.ErrorCodes;
namespace GNag.Operations
{
	public class Permission : Base
	{
		#region Properties
		#region id
		private bool id;
		public bool ID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}
		#endregion
		#region permissionCode

		private PermissionCodes permissionCode;
		public PermissionCodes PermissionCode
		{
			get
			{
				return permissionCode;
			}
			set
			{
				permissionCode = value;
			}
		}
		#endregion
		#region target

		public override string Target
		{
			get
			{
				return target;
			}
			set
			{
				// A\b.dll is stored as A/b.dll; readXML assigns the field directly and skips this.
				target = value.Replace('\\','/');
			}
		}
		#endregion

		#region targetAbsolute
		protected bool targetAbsolute;
		public bool TargetAbsolute
		{
			get
			{
				return targetAbsolute;
			}
			set
			{
				targetAbsolute = value;
			}
		}
		#endregion
		#region user

		private string user;
		public string User
		{
			get
			{
				return user;
			}
			set
			{
				user = value;
			}
		}
		#endregion
		#endregion

		#region Methods

		public override string ToString()
		{
			return user + "\t" + permissionCode.ToString() + "\t" + base.ToString();
		}
		#region setBlock

		public override bool setBlock(string location, bool setBlock)
		{
			// An absolute target ignores location, so every path built below is the target alone.
			if (targetAbsolute)
			{
				location = "";
			}
			try
			{
				#region fileExists

				if (!File.Exists(location + target))
				{
					Error.throwError(ErrorCodes.NOFILE);
					return false;
				}
				#endregion
				#region block
				FileInfo fileInfo;
				if (targetAbsolute)
				{
					fileInfo = new FileInfo(target);
				}
				else
				{
					fileInfo = new FileInfo(location + target);
				}
				FileSecurity fileSecurity = fileInfo.GetAccessControl();
				// Parsed case-insensitively by name, so each PermissionCodes name must also be a
				// FileSystemRights name, or Enum.Parse throws and the catch reports FILEPERM.
				FileSystemRights permission = (FileSystemRights)Enum.Parse(typeof(FileSystemRights), permissionCode.ToString(),true);

				String identity;
				// CURRENTUSER in any letter case means the account running the process; any other
				// text is used as the account name.
				if(User.ToUpper().Equals("CURRENTUSER"))
				{
					identity = WindowsIdentity.GetCurrent().Name;
				}
				else
				{
					identity = User;
				}
				if (setBlock)
				{
					fileSecurity.AddAccessRule(new FileSystemAccessRule(identity, permission, AccessControlType.Deny));
				}
				else
				{
					// Takes only the given right out of this account's matching Deny rules and
					// leaves other rules in place.
					fileSecurity.RemoveAccessRule(new FileSystemAccessRule(identity, permission, AccessControlType.Deny));
				}
				// Nothing changes on disk until the edited security is written back here.
				fileInfo.SetAccessControl(fileSecurity);
				return true;
				#endregion
			}
			catch (Exception e)
			{
				Error.throwError(ErrorCodes.FILEPERM, e);
				return false;
			}
		}
		#endregion
		#region checkStatus

		public override bool checkStatus(string location, bool correctStatus)
		{
			if (targetAbsolute)
			{
				location = "";
			}
			#region get Identity
			String identity;
			if (User.ToUpper().Equals("CURRENTUSER"))
			{
				identity = WindowsIdentity.GetCurrent().Name;
			}
			else
			{
				identity = User;
			}
			#endregion
			#region check Identity
			// A missing file is reported as NOFILE and counted as a failure.
			if (identity == null || !File.Exists(location + target))
			{
				Error.throwError(ErrorCodes.NOFILE);
				return false;
			}
			#endregion
			AuthorizationRuleCollection rules;
			#region getFileSecurity
			if (targetAbsolute)
			{
				// Includes explicit and inherited rules, with identities given as account names.
				rules = File.GetAccessControl(target).GetAccessRules(true, true, typeof(NTAccount));
			}
			else
			{
				rules = File.GetAccessControl(location + target).GetAccessRules(true, true, typeof(NTAccount));
			}
			#endregion
			foreach (FileSystemAccessRule rule in rules)
			{
				// Matching is by substring, so ALPHA also matches HOST\ALPHA2; the break below
				// stops the scan after the first matching rule.
				if (rule.IdentityReference.Value.Contains(identity))
				{
					// Splitting on commas leaves a leading space on every part after the first.
					String[] permissions = rule.FileSystemRights.ToString().Split(',');
					foreach (String permission in permissions)
					{
						// The state is wrong when a block is wanted but an Allow rule grants the
						// right, or when an unblock is wanted but a Deny rule holds it. Either way
						// setBlock corrects it, and its result is returned.
						if (correctStatus && permission.Equals(permissionCode.ToString()) && !rule.AccessControlType.ToString().Equals("Deny") || !correctStatus && permission.Equals(permissionCode.ToString()) && rule.AccessControlType.ToString().Equals("Deny"))
						{
							return setBlock(location, correctStatus);
						}
					}
					break;
				}
			}
			// No rule for the account, or no mismatch in it, counts as already correct.
			return true;
		}
		#endregion
		#region XML
		#region read
		public override void readXML(XmlTextReader inFile)
		{
			target = inFile.GetAttribute("Target");
			targetAbsolute = Boolean.Parse(inFile.GetAttribute("Target_Absolute"));
			user = inFile.GetAttribute("User");
			// Unlike setBlock's parse, this one is case-sensitive; a missing or misspelled
			// attribute makes Parse throw.
			permissionCode = (PermissionCodes)Enum.Parse(typeof(PermissionCodes), inFile.GetAttribute("Type"));
			id = Boolean.Parse(inFile.GetAttribute("ID"));
		}
		#endregion
		#region write
		public override void writeXML(XmlTextWriter outFile)
		{
			// Attribute names match those readXML expects, so a written element reads back into
			// the same fields.
			outFile.WriteStartElement("Permission");
			outFile.WriteAttributeString("Target", target);
			outFile.WriteAttributeString("Target_Absolute", targetAbsolute.ToString());
			outFile.WriteAttributeString("User", user);
			outFile.WriteAttributeString("Type", permissionCode.ToString());
			outFile.WriteAttributeString("ID", id.ToString());
			outFile.WriteEndElement();
		}
		#endregion
		#endregion
		#endregion
		#region Constructors
		public Permission(String inTarget, Boolean inTargetAbsolute, String inUser, PermissionCodes inPermissionCode, Boolean inID)
			: base(inTarget.Replace('\\','/'))
		{
			id = inID;
			targetAbsolute = inTargetAbsolute;
			permissionCode = inPermissionCode;
			user = inUser;
		}

		/// <summary>
		/// All fields come from the base constructor's call to readXML.
		/// </summary>
		public Permission(XmlTextReader inFile)
			: base(inFile)
		{
		}
		#endregion
	}
}
