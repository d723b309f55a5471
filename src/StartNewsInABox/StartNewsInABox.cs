/*
 * The handler that clsRegistry registers for feed: links. It writes the link it is given to
 * newFeed.dat in the reader's user folder and starts NewsInABox.exe from its own folder. A running
 * reader picks the file up through its file watcher, and a reader that starts reads it at
 * start-up.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace QuameTix.Newsreader
{
	internal class StartNewsInABox
	{
		/// <summary>
		/// The reader's user folder, as frm1000Kilder builds it.
		/// </summary>
		internal static string getUserLocalAppDir()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "QuameTix" + Path.DirectorySeparatorChar + "NewsInABox";
		}

		internal static void writeNewFeed(string p_url)
		{
			Directory.CreateDirectory(getUserLocalAppDir());
			File.WriteAllText(getUserLocalAppDir() + Path.DirectorySeparatorChar + "newFeed.dat", p_url);
		}

		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length > 0)
			{
				writeNewFeed(args[0]);
			}
			Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NewsInABox.exe"));
		}
	}
}
