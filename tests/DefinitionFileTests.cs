/*
 * Checks the round trip of GNagFoundDefs.xml: saveDefinitions writes the found definitions, and
 * constructing a FoundDefinitionManager reads them back and checks each one against the disk. At
 * load a blocked mimic that was put back is applied again, a registry edit is set to match the
 * recorded block state, and a definition whose target file is gone is dropped with a message and
 * removed from the file.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using GNag.Managers;
using Xunit;

namespace GNag.Tests
{
	public class DefinitionFileTests
	{
		[Fact]
		public void savedDefinitionsLoadBackTheSame()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				space.write("apps/App/intro.bik", "intro");
				space.write("apps/App/intro.wmv", "movie");
				space.write("apps/App/movies/blank.bik", "");
				space.write("apps/App/Expansion/exp.exe", "");
				space.write("apps/App/Expansion/logo.bik", "logo");
				// One operation of each kind plus a dependent, so the saved file holds all three
				// operation elements and a nested definition.
				FoundDefinitionManager found = space.scan(space.app(
					Workspace.move("intro.bik", "moved/intro.bik", true) + Workspace.mimic("intro.wmv") + Workspace.archive("movies/", "movies.zip", 9),
					Workspace.definition("Expansion", 1, "exp.exe", Workspace.move("logo.bik", "logo.bik.gnag", true), null)));
				List<string> errors = Workspace.messages(delegate
				{
					found.setBlock(true, 0);
					found.saveDefinitions();
				});
				string saved = space.read("GNagFoundDefs.xml");
				FoundDefinitionManager loaded = null;
				// The load's messages join the save's, so one Assert.Empty covers both steps.
				errors.AddRange(Workspace.messages(delegate { loaded = new FoundDefinitionManager(new KnownDefinitionManager()); }));

				Assert.Empty(errors);
				// Loading leaves GNagFoundDefs.xml exactly as it was saved.
				Assert.Equal(saved, space.read("GNagFoundDefs.xml"));
				Definition app = Assert.Single(loaded.Definitions);
				Assert.Equal("App", app.Name);
				Assert.True(app.Blocked);
				Assert.Equal(space.Root + "apps/App/", app.Location);
				// Operations come back as the same classes, in the order they were written.
				Assert.Equal(new[] {"Move", "Mimic", "Archive"}, app.Operations.ConvertAll(operation => operation.GetType().Name));
				Assert.Equal(space.Root + "apps/App/Expansion/", Assert.Single(app.Dependents).Location);
				Assert.True(app.Dependents[0].Blocked);
			}
		}

		[Fact]
		public void blockedMovieThatWasPutBackIsBlockedAgainAtLoad()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				space.write("apps/App/intro.wmv", "movie");
				FoundDefinitionManager found = space.scan(space.app(Workspace.mimic("intro.wmv")));
				Workspace.messages(delegate
				{
					found.setBlock(true, 0);
					found.saveDefinitions();
				});
				// Puts the original movie back in place of the mimic while the definition stays
				// recorded as blocked.
				File.Delete(space.Root + "apps/App/intro.wmv");
				File.Move(space.Root + "apps/App/intro.wmv.gnag", space.Root + "apps/App/intro.wmv");

				Assert.Empty(Workspace.messages(delegate { new FoundDefinitionManager(new KnownDefinitionManager()); }));
				// The load blocked it again: the empty mimic is in place and the movie is back in
				// its backup.
				Assert.Equal("", space.read("apps/App/intro.wmv"));
				Assert.Equal("movie", space.read("apps/App/intro.wmv.gnag"));
			}
		}

		/// <summary>
		/// A registry edit of a found application, in its state on loading (value null: no subkey), is kept and set right
		/// </summary>
		[Theory]
		[InlineData("Create", false, "1", null)]
		[InlineData("Create", true, "1", "1")]
		[InlineData("Delete", false, null, "1")]
		[InlineData("Delete", false, "1", "1")]
		public void foundRegistryEditIsSetRightAtLoad(string inType, bool inBlocked, string inValue, string inExpected)
		{
			using (Workspace space = new Workspace())
			{
				// The subkey is named after this workspace's unique folder, so runs do not share
				// registry state; a null inValue leaves the subkey uncreated.
				string subKey = "Software\\" + Path.GetFileName(space.Root.TrimEnd('/'));
				if (inValue != null)
				{
					Registry.CurrentUser.CreateSubKey(subKey).SetValue("SkipIntro", inValue);
				}
				// Only GNagFoundDefs.xml is written, holding App with one registry operation and
				// its Blocked attribute replaced by inBlocked.
				space.write("GNagFoundDefs.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><!--test--><GNag_Definitions Version=\"1\">"
				            + space.app("<Registry SubKey=\"" + subKey + "\" Base=\"CURRENTUSER\" Type=\"" + inType + "\" Value_Name=\"SkipIntro\" Value=\"1\" Backup_Value=\"\" />")
				            .Replace("Blocked=\"False\"", "Blocked=\"" + inBlocked + "\"") + "</GNag_Definitions>");
				try
				{
					FoundDefinitionManager loaded = null;
					Assert.Empty(Workspace.messages(delegate { loaded = new FoundDefinitionManager(new KnownDefinitionManager()); }));
					Assert.Equal(inBlocked, Assert.Single(loaded.Definitions).Blocked);
					// OpenSubKey must return a key in every case, so the subkey exists after the
					// load. For example, Create unblocked with an existing "1" removes the value
					// (expected null), while Delete unblocked with no subkey creates it holding
					// "1".
					Assert.Equal(inExpected, Registry.CurrentUser.OpenSubKey(subKey).GetValue("SkipIntro"));
				}
				finally
				{
					// Passing false means an absent subkey is not an error, so cleanup works in
					// every case.
					Registry.CurrentUser.DeleteSubKeyTree(subKey, false);
				}
			}
		}

		[Fact]
		public void foundApplicationWhoseFilesAreGoneIsDropped()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				space.write("apps/App/intro.bik", "intro");
				FoundDefinitionManager found = space.scan(space.app(Workspace.move("intro.bik", "intro.bik.gnag", true)));
				// Saved while unblocked; the ID target is then deleted so that the load cannot
				// find it.
				Workspace.messages(found.saveDefinitions);
				File.Delete(space.Root + "apps/App/intro.bik");
				FoundDefinitionManager loaded = null;
				List<string> errors = Workspace.messages(delegate { loaded = new FoundDefinitionManager(new KnownDefinitionManager()); });

				Assert.Contains("Operation's target file not found", Assert.Single(errors));
				Assert.Empty(loaded.Definitions);
				// The load rewrote the file without the dropped definition.
				Assert.DoesNotContain("<Definition ", space.read("GNagFoundDefs.xml"));
			}
		}
	}
}
