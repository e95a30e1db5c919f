/*
 * Exercises the manager calls behind the main window's controls: the quick scan by default
 * locations and dependents, the scan of a chosen folder, blocking and unblocking with each
 * operation kind, refusal of an unsupported operation and removal of a definition. Each test works
 * in its own Workspace, and most start with Workspace.scan, which fails the test if a message box
 * appears.
 */
using System.Collections.Generic;
using System.IO;
using GNag.Managers;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace GNag.Tests
{
	/// <summary>
	/// The jobs of the main window's controls, through the managers as the window calls them
	/// </summary>
	public class ManagerJobTests
	{
		[Fact]
		public void quickScanFindsInstalledApplicationWithDependentAndLeavesOutOthers()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				space.write("apps/App/sub/Expansion/exp.exe", "");
				// App is installed at its default location with its dependent two folders below
				// it; Other has a default location but no files there, so it must be left out.
				FoundDefinitionManager found = space.scan(
					space.app("", Workspace.definition("Expansion", 1, "exp.exe", "", null)),
					Workspace.definition("Other", 1, "other.exe", "", space.Root + "apps/Other/"));

				Definition app = Assert.Single(found.Definitions);
				Assert.Equal(space.Root + "apps/App/", app.Location);
				Assert.Equal(space.Root + "apps/App/sub/Expansion/", Assert.Single(app.Dependents).Location);
			}
		}

		[Fact]
		public void quickScanAfterAnEarlierFindAddsEachApplicationOnce()
		{
			using (Workspace space = new Workspace())
			{
				string[] definitions = new string[3];
				for (int i = 0; i < 3; i++)
				{
					// Builds the names A, B and C, each installed at its own default location.
					string name = "" + (char)('A' + i);
					space.write("apps/" + name + "/" + name + ".exe", "");
					definitions[i] = Workspace.definition(name, 1, name + ".exe", "", space.Root + "apps/" + name + "/");
				}
				// A first scan that knows only C saves it to GNagFoundDefs.xml, so the second scan
				// starts with C already found.
				Workspace.messages(space.scan(definitions[2]).saveDefinitions);

				FoundDefinitionManager found = space.scan(definitions);
				// The second scan must add A and B without a second C, and the list must read in
				// this order even though C was loaded first.
				Assert.Equal(new[] {"A", "B", "C"}, found.Definitions.ConvertAll(definition => definition.Name));
			}
		}

		[Fact]
		public void folderScanFindsApplicationInstalledElsewhere()
		{
			using (Workspace space = new Workspace())
			{
				space.write("elsewhere/deep/App/app.exe", "");
				// The quick scan looks only at the default location apps/App/, where nothing is
				// installed.
				FoundDefinitionManager found = space.scan(space.app(""));
				Assert.Empty(found.Definitions);

				// The folder scan reaches the application two levels below the chosen folder and
				// returns true.
				Assert.True(found.scanForApps(space.Root + "elsewhere/"));
				Assert.Equal(space.Root + "elsewhere/deep/App/", Assert.Single(found.Definitions).Location);
			}
		}

		[Fact]
		public void mimicBlockReplacesMovieAndUnblockPutsItBack()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				space.write("apps/App/intro.wmv", "movie");
				FoundDefinitionManager found = space.scan(space.app(Workspace.mimic("intro.wmv")));

				Assert.Empty(Workspace.messages(delegate { found.setBlock(true, 0); }));
				// Blocking leaves an empty intro.wmv and keeps the movie in its .gnag backup;
				// unblocking reverses both.
				Assert.Equal("", space.read("apps/App/intro.wmv"));
				Assert.Equal("movie", space.read("apps/App/intro.wmv.gnag"));

				Assert.Empty(Workspace.messages(delegate { found.setBlock(false, 0); }));
				Assert.Equal("movie", space.read("apps/App/intro.wmv"));
				Assert.False(space.exists("apps/App/intro.wmv.gnag"));
			}
		}

		[Fact]
		public void zipBlockPacksFolderIntoArchiveAndUnblockPutsArchiveBack()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				// An existing movies.zip lets the test check that it is backed up rather than
				// overwritten.
				space.write("apps/App/movies.zip", "original");
				space.write("apps/App/movies/intro.bik", "blank");
				FoundDefinitionManager found = space.scan(space.app(Workspace.archive("movies/", "movies.zip", 9)));

				Assert.Empty(Workspace.messages(delegate { found.setBlock(true, 0); }));
				Assert.Equal("original", space.read("apps/App/movies.zip.gnag"));
				// The new archive holds one entry, named relative to the packed folder; the using
				// block closes it before unblocking replaces the file.
				using (ZipFile zip = new ZipFile(space.Root + "apps/App/movies.zip"))
				{
					Assert.Equal("intro.bik", ((ZipEntry)Assert.Single(zip)).Name);
				}

				Assert.Empty(Workspace.messages(delegate { found.setBlock(false, 0); }));
				Assert.Equal("original", space.read("apps/App/movies.zip"));
				Assert.False(space.exists("apps/App/movies.zip.gnag"));
			}
		}

		[Fact]
		public void unzipBlockUnpacksArchiveOverFilesAndUnblockPutsThemBack()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				space.write("apps/App/data/intro.bik", "movie");
				space.write("patch/intro.bik", "blank");
				// A non-recursive zip of patch/, so its single entry is intro.bik with no folder
				// prefix, ready to unpack over data/.
				new FastZip().CreateZip(space.Root + "apps/App/patch.zip", space.Root + "patch", false, null);
				FoundDefinitionManager found = space.scan(space.app(Workspace.archive("patch.zip", "data/", -1)));

				// Unpacking overwrites data/intro.bik with the blank and keeps the replaced movie
				// as a .gnag backup.
				Assert.Empty(Workspace.messages(delegate { found.setBlock(true, 0); }));
				Assert.Equal("blank", space.read("apps/App/data/intro.bik"));
				Assert.Equal("movie", space.read("apps/App/data/intro.bik.gnag"));

				Assert.Empty(Workspace.messages(delegate { found.setBlock(false, 0); }));
				Assert.Equal("movie", space.read("apps/App/data/intro.bik"));
				Assert.False(space.exists("apps/App/data/intro.bik.gnag"));
			}
		}

		[Fact]
		public void permissionOperationIsRefusedOffWindows()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				// Written without Workspace.scan, because scan would fail on the message this test
				// expects.
				space.writeDefinitions(1, space.app("<Permission Target=\"app.exe\" Target_Absolute=\"False\" User=\"CURRENTUSER\" Type=\"ReadData\" ID=\"True\" />"));
				FoundDefinitionManager found = null;
				List<string> errors = Workspace.messages(delegate
				{
					found = new FoundDefinitionManager(new KnownDefinitionManager());
					found.quickScanForApps();
				});

				// As the test name says, this expects a run off Windows; the application is
				// refused rather than added.
				Assert.Contains("An application was discovered that is incompatible with blocking on this operating system", Assert.Single(errors));
				Assert.Empty(found.Definitions);
			}
		}

		[Fact]
		public void removeUnblocksAndDropsDefinitionFromBothLists()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				space.write("apps/App/intro.bik", "intro");
				FoundDefinitionManager found = space.scan(space.app(Workspace.move("intro.bik", "intro.bik.gnag", true)));
				KnownDefinitionManager known = null;

				Assert.Empty(Workspace.messages(delegate
				{
					found.setBlock(true, 0);
					found.saveDefinitions();
					// Removal runs after the save, so the files on disk must change as well.
					found.removeDefinition(new int[] {0});
					known = new KnownDefinitionManager();
				}));
				Assert.Equal("intro", space.read("apps/App/intro.bik"));
				Assert.Empty(found.Definitions);
				// A fresh KnownDefinitionManager built after the removal lists nothing, so the
				// removal also reached the known definitions on disk.
				Assert.Empty(known.Definitions);
				Assert.DoesNotContain("App", space.read("GNagFoundDefs.xml"));
			}
		}
	}
}
