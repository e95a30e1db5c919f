/*
 * Abstract blocking operation keyed by a target string; subclasses apply, undo, check and XML
 * round-trip their own blocks.
 */
using System.Xml;
namespace GNag.Operations
{
	public abstract class Base
	{
		#region Properties
		protected string target;
		public virtual string Target
		{
			get
			{
				return target;
			}
			set
			{
				target = value;
			}
		}
		#endregion
		#region Methods
		public abstract bool setBlock(string location, bool setBlock);

		public abstract bool checkStatus(string location, bool correctStatus);

		public override string ToString()
		{
			return Target;
		}

		public abstract void readXML(XmlTextReader inFile);

		public abstract void writeXML(XmlTextWriter outFile);
		#endregion
		#region Constructors
		public Base(string inTarget)
		{
			Target = inTarget;
		}

		public Base(XmlTextReader inFile)
		{
			// readXML runs on the subclass before that subclass's constructor body, so its field
			// initializers must not overwrite what was read.
			readXML(inFile);
		}
		#endregion
	}
}
