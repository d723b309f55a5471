/*
 * Checks the feed: link handler. The launcher's file is taken up by the next start and by the
 * running reader. For each registry case, the feed key is set to a state, checkAndFixRegistry runs
 * with a FixRegistry value, and the written command and the new FixRegistry are read back.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace QuameTix.Newsreader.Tests
{
	/// <summary>
	/// The feed: link handler: the launcher's file, and the branches of the registration that
	/// ask nothing.
	/// </summary>
	public class LauncherTests : IDisposable
	{
		/// <summary>
		/// Passed with NewsInABox.exe appended; the handler written must name StartNewsInABox.exe
		/// in this same folder.
		/// </summary>
		private const string coProgramFolder = "/opt/reader/";

		public LauncherTests()
		{
			TestEnvironment.Init();
		}

		/// <summary>
		/// Removes the handler, so a reader started later finds none and asks nothing.
		/// </summary>
		public void Dispose()
		{
			setHandler(null);
		}

		/// <summary>
		/// Deletes the whole feed key first so nothing from an earlier test survives. Given a
		/// command, it recreates only shell\open\command with that command as the default value.
		/// </summary>
		private static void setHandler(string p_command)
		{
			if (Registry.ClassesRoot.OpenSubKey("feed") != null)
			{
				Registry.ClassesRoot.DeleteSubKeyTree("feed");
			}
			if (p_command != null)
			{
				Registry.ClassesRoot.CreateSubKey("feed\\shell\\open\\command").SetValue("", p_command);
			}
		}

		private static string handler()
		{
			return Registry.ClassesRoot.OpenSubKey("feed\\shell\\open\\command").GetValue("").ToString();
		}

		/// <summary>
		/// FixRegistry may be raised through the ref AppData, and it is returned so a test sees
		/// whether a fix was recorded.
		/// </summary>
		private static int checkAndFix(int p_fixRegistry)
		{
			AppData data = new AppData();
			data.FixRegistry = p_fixRegistry;
			clsRegistry.checkAndFixRegistry(null, null, ref data, coProgramFolder + "NewsInABox.exe");
			return data.FixRegistry;
		}

		[Fact]
		public void AMissingHandlerIsWrittenWithTheLauncher_AndTheFixIsRemembered()
		{
			setHandler(null);
			// With no handler, FixRegistry 1 becomes 2, the launcher is written with a quoted %1,
			// and the key gets an empty URL Protocol value.
			Assert.Equal(2, checkAndFix(1));
			Assert.Equal(coProgramFolder + "StartNewsInABox.exe \"%1\"", handler());
			Assert.Equal("", Registry.ClassesRoot.OpenSubKey("feed").GetValue("URL Protocol"));
		}

		[Fact]
		public void TheLauncherInTheProgramFolderIsLeftAsItIs()
		{
			setHandler(coProgramFolder + "StartNewsInABox.exe \"%1\"");
			// The right handler is left untouched: FixRegistry stays 1 and no URL Protocol value
			// is added.
			Assert.Equal(1, checkAndFix(1));
			Assert.Null(Registry.ClassesRoot.OpenSubKey("feed").GetValue("URL Protocol"));
		}

		[Fact]
		public void AnotherProgramsHandlerIsReplacedWithoutAskingOnceFixRegistryIs2()
		{
			setHandler("/usr/bin/otherreader \"%1\"");
			// With FixRegistry already 2, another program's handler is replaced without asking.
			Assert.Equal(2, checkAndFix(2));
			Assert.Equal(coProgramFolder + "StartNewsInABox.exe \"%1\"", handler());
		}

		[Fact]
		public void TheLaunchersFileIsSubscribedAtTheNextStart()
		{
			// The user folder is removed so writeNewFeed has to create it.
			if (Directory.Exists(TestEnvironment.UserDir))
			{
				Directory.Delete(TestEnvironment.UserDir, true);
			}
			string url = TestEnvironment.Serve("launched.xml", TestEnvironment.Rss("launched", "Launched story"));
			StartNewsInABox.writeNewFeed("feed:" + url);
			Assert.Equal("feed:" + url, File.ReadAllText(Path.Combine(TestEnvironment.UserDir, AppData.NewFeedFilename)));

			frm1000Kilder reader = TestEnvironment.StartReader(null, false);
			// At start the reader takes the file up, deletes it and subscribes the address with
			// the feed: prefix removed.
			Assert.False(File.Exists(Path.Combine(TestEnvironment.UserDir, AppData.NewFeedFilename)));
			Assert.Equal(url, ((AppData)TestEnvironment.Field(reader, "prAppData")).PersonalFeeds[0].URL);
			Assert.Contains("Launched story", TestEnvironment.Page);

			// While the reader runs, the file watcher reports a new file on a thread of its own;
			// the reader takes it up on its own thread, when its messages are handled.
			StartNewsInABox.writeNewFeed("feed:" + TestEnvironment.Serve("watched.xml", TestEnvironment.Rss("watched", "Watched story")));
			Thread watcher = new Thread(delegate() { TestEnvironment.Call(reader, "NewFeedFileWatcher_Changed", null, null); });
			watcher.Start();
			watcher.Join();
			// The wait shows that the other thread alone does not change the page; the story
			// appears only after DoEvents.
			Thread.Sleep(2000);
			Assert.DoesNotContain("Watched story", TestEnvironment.Page);
			Application.DoEvents();
			reader.Close();
			Assert.Contains("Watched story", TestEnvironment.Page);
		}
	}
}
