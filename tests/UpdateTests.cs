/*
 * Drives the update path of KnownDefinitionManager and FoundDefinitionManager against a local
 * Python server. served starts update_server.py on a free loopback port and points
 * WebRequest.DefaultWebProxy at it, so GNag's requests go there; the server is given the
 * definitions file to serve and the program build to report. The tests cover a definition update
 * that keeps a found application's location and block, the report of a newer program build, and an
 * unreachable server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GNag.Enumerations;
using GNag.Managers;
using Xunit;

namespace GNag.Tests
{
	/// <summary>
	/// Updates through stubs/update_server.py, reached as the proxy as the README starts GNag
	/// </summary>
	public class UpdateTests
	{
		/// <summary>
		/// Port 0 lets the system pick a free port, which is read back before the listener stops so
		/// that the server can bind it.
		/// </summary>
		private static int freePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Runs inAction while the stand-in serves inDefinitions and the program build inBuild, with GNag's requests pointed at it
		/// </summary>
		private static void served(string inDefinitions, uint inBuild, Action inAction)
		{
			int port = freePort();
			// Arguments are the quoted script path, the port, the quoted definitions path and the
			// build; the script is looked for beside the test assembly.
			ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update_server.py")
			                                              + "\" " + port + " \"" + inDefinitions + "\" " + inBuild);
			start.UseShellExecute = false;
			Process server = Process.Start(start);
			// Waits until the server accepts a connection, up to 100 tries 50 ms apart; if none
			// succeeds, the action still runs and meets the connection failure.
			for (int i = 0; i < 100; i++)
			{
				try
				{
					new TcpClient("127.0.0.1", port).Close();
					break;
				}
				catch (SocketException)
				{
					System.Threading.Thread.Sleep(50);
				}
			}
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
			try
			{
				inAction();
			}
			finally
			{
				// Kills the server even when the action fails an assertion.
				server.Kill();
				server.Dispose();
			}
		}

		[Fact]
		public void updateReplacesFoundApplicationKeepingItsLocationAndBlock()
		{
			using (Workspace space = new Workspace())
			{
				space.write("apps/App/app.exe", "");
				space.write("apps/App/intro.bik", "intro");
				string move = Workspace.move("intro.bik", "intro.bik.gnag", true);
				// The local definitions get a lower version than the served file, so an update is
				// due.
				space.writeDefinitions(2026120000, space.app(move));
				Assert.Empty(Workspace.messages(delegate
				{
					FoundDefinitionManager first = new FoundDefinitionManager(new KnownDefinitionManager());
					first.quickScanForApps();
					first.setBlock(true, 0);
					first.saveDefinitions();
				}));
				// The served file raises App to version 2 with the same move and adds Other, which
				// is not installed.
				space.write("served.xml", "<?xml version=\"1.0\"?><!--served--><GNag_Definitions Version=\"2026120100\">"
				            + Workspace.definition("App", 2, "app.exe", move, space.Root + "apps/App/")
				            + Workspace.definition("Other", 1, "other.exe", "", null) + "</GNag_Definitions>");
				KnownDefinitionManager known = null;
				FoundDefinitionManager found = null;
				// Reporting the program's own build means only the definitions differ.
				served(space.Root + "served.xml", GNagInfo.PROGRAM_VERSION, delegate
				{
					Assert.Empty(Workspace.messages(delegate
					{
						known = new KnownDefinitionManager();
						found = new FoundDefinitionManager(known);
						Assert.Equal(UpdateReturnCodes.DEFINITION_UPDATE_NEEDED, known.checkForUpdates());
						Assert.True(known.update());
						// Replaces the found App with its new definition; the asserts show that it
						// keeps its location and blocked state and that the files stay blocked.
						found.updateFoundDefinitions();
						found.saveDefinitions();
					}));
				});

				Assert.Equal(2026120100u, known.Version);
				Assert.Equal(2, known.Definitions.Count);
				Definition app = Assert.Single(found.Definitions);
				Assert.Equal(2u, app.Version);
				Assert.Equal(space.Root + "apps/App/", app.Location);
				Assert.True(app.Blocked);
				Assert.True(space.exists("apps/App/intro.bik.gnag") && !space.exists("apps/App/intro.bik"));
			}
		}

		[Fact]
		public void newerProgramBuildIsReported()
		{
			using (Workspace space = new Workspace())
			{
				space.writeDefinitions(2026120100);
				// Serves the local file itself, so only the build, one above the program's,
				// differs.
				served(space.Root + "GNagDefs.xml", GNagInfo.PROGRAM_VERSION + 1, delegate
				{
					Assert.Equal(UpdateReturnCodes.PROGRAM_UPDATE_NEEDED, new KnownDefinitionManager().checkForUpdates());
				});
			}
		}

		[Fact]
		public void unreachableServerIsReportedAndChangesNothing()
		{
			using (Workspace space = new Workspace())
			{
				space.writeDefinitions(2026120000, space.app(""));
				string before = space.read("GNagDefs.xml");
				// Nothing listens on a fresh free port, so each request through this proxy fails
				// to connect.
				WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", freePort());
				KnownDefinitionManager known = new KnownDefinitionManager();
				List<string> errors = Workspace.messages(delegate { Assert.Equal(UpdateReturnCodes.ERROR, known.checkForUpdates()); });

				Assert.Contains("Cannot connect to update server (server might be offline)", Assert.Single(errors));
				Assert.Single(known.Definitions);
				// The failed check leaves the loaded definitions and GNagDefs.xml as they were.
				Assert.Equal(before, space.read("GNagDefs.xml"));
			}
		}
	}
}
