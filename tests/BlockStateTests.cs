/*
 * Checks that FoundDefinitionManager.setBlock applies a found definition's operations on disk and
 * reverses them, always for the definition at index 0 returned by Workspace.scan. Each test builds
 * a fresh Workspace, writes the install files, scans, and runs the manager calls inside
 * Workspace.messages, so an empty result means no message box was shown. The last test runs
 * quickScanForApps again and checks that it picks up a dependent installed after the first scan.
 */
using System.Collections.Generic;
using GNag.Managers;
using Xunit;

namespace GNag.Tests
{
	public class BlockStateTests
	{
		private static void installApp(Workspace space)
		{
			// app.exe is App's ID file; intro.bik gets distinct text so that a read after
			// unblocking proves the original came back.
			space.write("apps/App/app.exe", "");
			space.write("apps/App/intro.bik", "intro");
		}

		private static void installExpansion(Workspace space)
		{
			space.write("apps/App/Expansion/exp.exe", "");
			space.write("apps/App/Expansion/logo.bik", "logo");
		}

		/// <summary>
		/// Given to App as a dependent with no default location; the scan finds it in the folder
		/// that installExpansion writes under App.
		/// </summary>
		private static readonly string expansion = Workspace.definition("Expansion", 1, "exp.exe", Workspace.move("logo.bik", "logo.bik.gnag", true), null);

		[Fact]
		public void blockThenUnblockOfAnApplicationWithADependent()
		{
			using (Workspace space = new Workspace())
			{
				installApp(space);
				installExpansion(space);
				FoundDefinitionManager found = space.scan(space.app(Workspace.move("intro.bik", "intro.bik.gnag", true), expansion));

				// Blocking index 0 also blocks its dependent, as the rename of logo.bik below
				// shows.
				Assert.Empty(Workspace.messages(delegate { found.setBlock(true, 0); }));
				Assert.True(found.Definitions[0].Blocked);
				Assert.True(space.exists("apps/App/intro.bik.gnag") && !space.exists("apps/App/intro.bik"));
				Assert.True(space.exists("apps/App/Expansion/logo.bik.gnag") && !space.exists("apps/App/Expansion/logo.bik"));

				Assert.Empty(Workspace.messages(delegate { found.setBlock(false, 0); }));
				Assert.False(found.Definitions[0].Blocked);
				// Unblocking index 0 likewise unblocks the dependent and restores both movies.
				Assert.False(found.Definitions[0].Dependents[0].Blocked);
				Assert.Equal("intro", space.read("apps/App/intro.bik"));
				Assert.Equal("logo", space.read("apps/App/Expansion/logo.bik"));
				Assert.False(space.exists("apps/App/intro.bik.gnag") || space.exists("apps/App/Expansion/logo.bik.gnag"));
			}
		}

		[Fact]
		public void unblockOfAnUnblockedApplicationKeepsItUnblocked()
		{
			using (Workspace space = new Workspace())
			{
				installApp(space);
				FoundDefinitionManager found = space.scan(space.app(Workspace.move("intro.bik", "intro.bik.gnag", true)));

				Assert.Empty(Workspace.messages(delegate { found.setBlock(false, 0); }));
				Assert.False(found.Definitions[0].Blocked);
				Assert.Equal("intro", space.read("apps/App/intro.bik"));
			}
		}

		[Fact]
		public void failingOperationLeavesFilesUnchangedAndDefinitionUnblocked()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				space.write("apps/App/intro.wmv", "movie");
				// missing.bik is never written, yet the scan still yields the definition, so the
				// move fails only when blocking; the mimic comes after it in the operation list.
				FoundDefinitionManager found = space.scan(space.app(Workspace.move("missing.bik", "missing.bik.gnag", false) + Workspace.mimic("intro.wmv")));

				List<string> errors = Workspace.messages(delegate { found.setBlock(true, 0); });
				Assert.Contains("Unable to move file", errors[0]);
				// Only the end state is checked: the definition stays unblocked and intro.wmv
				// matches its state before the call, with no backup left.
				Assert.False(found.Definitions[0].Blocked);
				Assert.Equal("movie", space.read("apps/App/intro.wmv"));
				Assert.False(space.exists("apps/App/intro.wmv.gnag"));
			}
		}

		[Fact]
		public void secondScanFindsADependentInstalledAfterTheFirst()
		{
			using (Workspace space = new Workspace())
			{
				installApp(space);
				FoundDefinitionManager found = space.scan(space.app(Workspace.move("intro.bik", "intro.bik.gnag", true), expansion));
				// Expansion is not installed yet, so the first scan finds App alone.
				Assert.Empty(found.Definitions[0].Dependents);

				installExpansion(space);
				// The second quick scan returns true, shows no message and attaches the new
				// dependent without changing App's block state.
				Assert.Empty(Workspace.messages(delegate { Assert.True(found.quickScanForApps()); }));
				Assert.Equal("Expansion", Assert.Single(found.Definitions[0].Dependents).Name);
				Assert.False(found.Definitions[0].Blocked);
			}
		}
	}
}
