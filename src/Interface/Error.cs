/*
 * Shows a failure to the user in a modal warning box. A code picks a message from a fixed table,
 * and that message follows a reminder about elevated rights. An optional exception's full text is
 * added at the end.
 */
using System;
using System.Windows.Forms;
using GNag.Enumerations;
namespace GNag.Interface
{
	public static class Error
	{
		/// <summary>
		/// Indexed by the ErrorCodes value cast to int, so entry order must follow the enum's
		/// declaration order; a code past the last entry throws IndexOutOfRangeException.
		/// </summary>
		public static string[] errors = {
"Unable to load definition file",
"Malformed definition file, check for a program update",
"Unable to save definition file",
"Cannot connect to update server (server might be offline)",
"Unable to update",
"Invalid registry base",
"Invalid registry operation",
"Unable to edit the registry",
"Unable to set file permissions",
"Unable to move file",
"An application was discovered that is incompatible with blocking on this operating system",
"Operation's target file not found",
"File failed to move properly",
"Target registry entry does not exist",
"Compression operation failed"
};
		public static void throwError(ErrorCodes inCode)
		{
			MessageBox.Show("Please make sure that GNag is running as an administrator and/or UAC elevated mode!\n\n" + errors[((int) inCode)],"GNag has encountered an error",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
		}

		public static void throwError(ErrorCodes inCode, Exception e)
		{
			// e.ToString() adds the exception type, message and stack trace on the next line.
			MessageBox.Show("Please make sure that GNag is running as an administrator and/or UAC elevated mode!\n\n" + errors[((int) inCode)] + "\n" + e.ToString(),"GNag has encountered an error",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
		}
	}
}
