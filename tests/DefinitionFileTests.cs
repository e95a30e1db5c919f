using System.Collections.Generic;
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
				errors.AddRange(Workspace.messages(delegate { loaded = new FoundDefinitionManager(new KnownDefinitionManager()); }));

				Assert.Empty(errors);
				Assert.Equal(saved, space.read("GNagFoundDefs.xml"));
				Definition app = Assert.Single(loaded.Definitions);
				Assert.Equal("App", app.Name);
				Assert.True(app.Blocked);
				Assert.Equal(space.Root + "apps/App/", app.Location);
				Assert.Equal(new[] {"Move", "Mimic", "Archive"}, app.Operations.ConvertAll(operation => operation.GetType().Name));
				Assert.Equal(space.Root + "apps/App/Expansion/", Assert.Single(app.Dependents).Location);
				Assert.True(app.Dependents[0].Blocked);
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
				Workspace.messages(found.saveDefinitions);
				System.IO.File.Delete(space.Root + "apps/App/intro.bik");
				FoundDefinitionManager loaded = null;
				List<string> errors = Workspace.messages(delegate { loaded = new FoundDefinitionManager(new KnownDefinitionManager()); });

				Assert.Contains("Operation's target file not found", Assert.Single(errors));
				Assert.Empty(loaded.Definitions);
				Assert.DoesNotContain("<Definition ", space.read("GNagFoundDefs.xml"));
			}
		}
	}
}
