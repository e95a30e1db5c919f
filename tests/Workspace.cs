/*
 * Gives each test its own GNag working directory under the system temp folder, plus the helpers to
 * fill it. The constructor copies mimic_files from the test output folder and makes the directory
 * current; Dispose restores the previous directory and deletes it. The string builders produce the
 * definition XML that writeDefinitions puts into GNagDefs.xml, and messages runs manager calls
 * while closing and recording each message box they raise. Tests run one at a time because they
 * change the current directory and WebRequest.DefaultWebProxy, which the whole process shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GNag.Managers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GNag.Tests
{
	/// <summary>
	/// A working directory of GNag's for one test: made current, with the mimic_files beside it
	/// </summary>
	public class Workspace : IDisposable
	{
		private readonly string previous = Directory.GetCurrentDirectory();
		/// <summary>
		/// Ends in a slash so that paths are built by concatenation; the N format gives a GUID of
		/// hex digits only, one folder per workspace.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "gnag-test-" + Guid.NewGuid().ToString("N")) + "/";

		public Workspace()
		{
			Directory.CreateDirectory(Root + "mimic_files");
			foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mimic_files")))
			{
				File.Copy(file, Root + "mimic_files/" + Path.GetFileName(file));
			}
			// Made current after the copy, so the files GNag writes, such as GNagDefs.xml, land
			// under Root, where the tests read them back.
			Directory.SetCurrentDirectory(Root);
		}

		public void Dispose()
		{
			// Restored before the deletion, so the folder being deleted is not the current
			// directory.
			Directory.SetCurrentDirectory(previous);
			Directory.Delete(Root, true);
		}

		#region Files
		public void write(string inPath, string inText)
		{
			// Creates the parent folders first, so any nested path can be written.
			Directory.CreateDirectory(Path.GetDirectoryName(Root + inPath));
			File.WriteAllText(Root + inPath, inText);
		}

		public string read(string inPath)
		{
			return File.ReadAllText(Root + inPath);
		}

		public bool exists(string inPath)
		{
			return File.Exists(Root + inPath);
		}

		public void writeDefinitions(uint inVersion, params string[] inDefinitions)
		{
			write("GNagDefs.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><!--test--><GNag_Definitions Version=\"" + inVersion + "\">"
			      + string.Concat(inDefinitions) + "</GNag_Definitions>");
		}
		#endregion

		#region Definitions
		/// <summary>
		/// Writes inDefinitions to GNagDefs.xml and quick scans for them as the main window does
		/// </summary>
		public FoundDefinitionManager scan(params string[] inDefinitions)
		{
			writeDefinitions(1, inDefinitions);
			FoundDefinitionManager found = null;
			Assert.Empty(messages(delegate
			{
				found = new FoundDefinitionManager(new KnownDefinitionManager());
				found.quickScanForApps();
			}));
			return found;
		}

		/// <summary>
		/// The definition of App, installed by default in apps/App/
		/// </summary>
		public string app(string inOperations, params string[] inDependents)
		{
			return definition("App", 1, "app.exe", inOperations, Root + "apps/App/", inDependents);
		}

		public static string definition(string inName, uint inVersion, string inIdFile, string inOperations,
		                                string inDefaultLocation, params string[] inDependents)
		{
			string dependents = "";
			foreach (string dependent in inDependents)
			{
				dependents += "<Dependent>" + dependent + "</Dependent>";
			}
			// Values go in without escaping, so they must not contain quotes, ampersands or angle
			// brackets. Location starts empty and Blocked false, and a null default location gives
			// an empty Default_Locations.
			return "<Definition Name=\"" + inName + "\" Location=\"\" Comment=\"\" Version=\"" + inVersion + "\" Blocked=\"False\">"
				+ "<ID_Files><ID_File>" + inIdFile + "</ID_File></ID_Files><Operations>" + inOperations + "</Operations><Default_Locations>"
				+ (inDefaultLocation == null ? "" : "<Default_Location>" + inDefaultLocation + "</Default_Location>")
				+ "</Default_Locations><Dependent_Definitions>" + dependents + "</Dependent_Definitions></Definition>";
		}

		public static string move(string inTarget, string inDestination, bool inID)
		{
			return "<Move Target=\"" + inTarget + "\" Target_Absolute=\"False\" Destination=\"" + inDestination
				+ "\" Destination_Absolute=\"False\" ID=\"" + inID + "\" />";
		}

		public static string mimic(string inTarget)
		{
			return "<Mimic Target=\"" + inTarget + "\" Target_Absolute=\"False\" Type=\"WMV\" ID=\"True\" />";
		}

		public static string archive(string inTarget, string inDestination, int inLevel)
		{
			return "<Archive Target=\"" + inTarget + "\" Target_Absolute=\"False\" Destination=\"" + inDestination
				+ "\" Destination_Absolute=\"False\" Type=\"ZIP\" Level=\"" + inLevel + "\" ID=\"True\" />";
		}
		#endregion

		/// <summary>
		/// Runs inAction, closing each MessageBox that it opens; returns their texts
		/// </summary>
		public static List<string> messages(Action inAction)
		{
			List<string> texts = new List<string>();
			// A Windows Forms timer ticks on this thread while a modal message box runs its
			// message loop, so it can close the box that inAction is waiting on.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// The open forms are copied first, because closing a form removes it from
				// Application.OpenForms during the loop.
				foreach (Form form in new List<Form>(System.Linq.Enumerable.OfType<Form>(Application.OpenForms)))
				{
					// Only forms whose type has a private msgbox_text field are read and closed;
					// other forms stay open.
					FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					if (text != null)
					{
						texts.Add((string)text.GetValue(form));
						form.Close();
					}
				}
			};
			timer.Start();
			try
			{
				inAction();
			}
			finally
			{
				// Disposing stops the timer, so it cannot close boxes after this call returns.
				timer.Dispose();
			}
			return texts;
		}
	}
}
