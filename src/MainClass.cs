/*
 * Asks the user to accept the terms in GNagInfo.ABOUT, unless the found-definitions file already
 * exists, then runs the main GUI window; answering No ends the program.
 */
using System;
using System.IO;
using System.Windows.Forms;

using GNag.Interface;

namespace GNag {
	class MainClass{
		[STAThread]
		public static void Main(string[] args) {
			if(!File.Exists(GNagInfo.FOUND_DEFINITION_FILE_NAME)) {
				if(MessageBox.Show(GNagInfo.ABOUT + "\n Do you agree with the terms?",
				                   "Agreement",
				                   MessageBoxButtons.YesNo) == DialogResult.No) {
					Application.Exit();
					return;
				}
			}
			
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new GUI());
		}
	}
}
