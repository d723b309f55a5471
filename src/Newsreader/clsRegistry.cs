/*
 * Keeps the Windows registry in step with the reader. It covers three things: the handler for feed
 * links under HKEY_CLASSES_ROOT, the per-user Run entry that starts the reader with Windows, and
 * the stored name and registration code. checkAndFixRegistry classifies the current feed handler
 * through checkRegistry and, depending on AppData.FixRegistry, rebuilds it with fixRegistry.
 * insertRegCode stores the name and code through insertVal, and isRegistered reads them back and
 * passes them to validateRegistrationCode. Every registry handle is opened and closed within one
 * method, so only constants and the passed AppData are shared.
 */
using System;
using System.IO;
using System.Security;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Permissions;

namespace QuameTix.Newsreader
{
	internal class clsRegistry : clsConstants
	{
		/// <summary>
		/// Executable that fixRegistry writes into the feed open command; checkRegistry treats a
		/// command naming it in the program folder as already correct.
		/// </summary>
		private const string coStart1000KilderExe = "StartNewsInABox.exe";
		/// <summary>
		/// A feed command naming this executable in the program folder counts as the reader's own
		/// entry and is rewritten without asking.
		/// </summary>
		private const string co1000KilderExe = "NewsInABox.exe";
		private const string coQuameTixKeyname = "QuameTix";
		/// <summary>
		/// Second argument to getMD5 when the expected code is derived from the user name; changing
		/// it makes every stored code fail validation.
		/// </summary>
		private const string coVerySecretPassword = "YOUR_REGISTRATION_SECRET";
		private const string coRegCodeKeyname = "RegCode";
		private const string coNameKeyname = "Name";

		/// <summary>
		/// During installation information is stored in the
		/// registry. This method maintains the described information.
		/// </summary>
		/// <param name="p_splash">The splashscreen window handle</param>
		/// <param name="p_frm1000Kilder">The mainwindow handle</param>
		/// <param name="p_path">The absolute path of the newsreader</param>
		internal static void checkAndFixRegistry(frmSplashscreen p_splash, frm1000Kilder p_frm1000Kilder, ref AppData p_appData, string p_path)
		{
			// Reduces the executable path to its folder plus a trailing separator, e.g.
			// C:\App\x.exe becomes C:\App\, so executable names can be appended directly.
			string apppath = Path.GetDirectoryName(p_path) + Path.DirectorySeparatorChar;
			int res = checkRegistry(apppath);

			// A result of 0 means the handler already runs coStart1000KilderExe from this folder,
			// so nothing is changed.
			if(res > 0)
			{
				// FixRegistry 1 rewrites the reader's own entry silently but asks before replacing
				// another program's, 2 always rewrites, and any other value leaves the registry
				// alone; each rewrite stores 2, so later starts no longer ask.
				switch(p_appData.FixRegistry)
				{
					default:
						break;
					case 1:
						if(res == 1)
						{
							fixRegistry(apppath); p_appData.FixRegistry = 2;
						}
						else if(res == 2)
						{
							// The splash is hidden so it does not cover the question, and it is
							// shown again whichever button is chosen.
							p_splash.Hide();
							string msg = frm1000Kilder.AppResources.getString("clsRegistry_Warning");
							DialogResult mbres = MessageBox.Show(p_frm1000Kilder, msg, ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
							if(mbres == DialogResult.Yes)
							{
								fixRegistry(apppath); p_appData.FixRegistry = 2;
							}
							p_splash.Show(); p_splash.Refresh();
						}
						break;
					case 2:
						fixRegistry(apppath); p_appData.FixRegistry = 2;
						break;
				}
			}
		}

		/// <summary>
		/// Returns 0 when the open command names coStart1000KilderExe in p_path, 1 when any key
		/// level is missing or the command names co1000KilderExe there, and 2 when it names
		/// anything else.
		/// </summary>
		private static int checkRegistry(string p_path)
		{
			int resValue = 1;
			RegistryKey rk = Registry.ClassesRoot.OpenSubKey("feed");
			if (rk != null)
			{
				RegistryKey rkShell = rk.OpenSubKey("shell");
				if (rkShell != null)
				{
					RegistryKey rkOpen = rkShell.OpenSubKey("open");
					if(rkOpen != null)
					{
						RegistryKey rkCommand = rkOpen.OpenSubKey("command");
						if(rkCommand != null)
						{
							// The default value holds the whole command line, and a missing one reads
							// as empty; a match anywhere in it counts, so surrounding quotes and the
							// %1 argument do not matter.
							string res = rkCommand.GetValue("", "").ToString();
							if(res.IndexOf(p_path + co1000KilderExe) >= 0)
								resValue = 1;
							else if(res.IndexOf(p_path + coStart1000KilderExe) >= 0)
								resValue = 0;
							else
								resValue = 2;
							rkCommand.Close();
						}
						else
						{
							resValue = 1;
						}
						rkOpen.Close();
					}
					else
					{
						resValue = 1;
					}
					rkShell.Close();
				}
				else
				{
					resValue = 1;
				}
				rk.Close();
			}
			else
			{
				resValue = 1;
			}
			return resValue;
		}

		/// <summary>
		/// Replaces the whole feed key tree with a fresh link handler; errors are only logged and
		/// are not reported to the caller.
		/// </summary>
		private static void fixRegistry(string p_path)
		{
			try
			{
				RegistryPermission r = new RegistryPermission(PermissionState.Unrestricted);
				// Asserts unrestricted registry access for the writes below, and RevertAssert near
				// the end removes the assertion again.
				r.Assert();
				RegistryKey rk = Registry.ClassesRoot.OpenSubKey("feed");
				if (rk != null)
				{
					rk.Close();
					try
					{
						// Deleting first drops values or verbs left by another handler; a failed
						// delete is logged and the rebuild still goes ahead.
						Registry.ClassesRoot.DeleteSubKeyTree("feed");
					}
					catch(Exception e)
					{
						clsLog.debug(e.Message + " - " + e.StackTrace);
					}
				}
				
				rk = Registry.ClassesRoot.CreateSubKey("feed");
				rk.SetValue("", "URL:RSS Feed URL");
				rk.SetValue("EditFlags", 2);
				// An empty URL Protocol value is what makes Windows treat the key name as a link
				// scheme.
				rk.SetValue("URL Protocol", "");
				RegistryKey rkIcon = rk.CreateSubKey("DefaultIcon");
				// p_path already ends with a separator, so GetDirectoryName returns that same
				// folder and App.ico is expected beside the executable.
				rkIcon.SetValue("", Path.GetDirectoryName(p_path) + Path.DirectorySeparatorChar + "App.ico");
				rkIcon.Close();
				
				RegistryKey rkShell = rk.CreateSubKey("shell");
				RegistryKey rkOpen = rkShell.CreateSubKey("open");
				RegistryKey rkCommand = rkOpen.CreateSubKey("command");
				// Writes p_path plus coStart1000KilderExe, a space and a quoted %1, which Windows
				// replaces with the clicked link.
				rkCommand.SetValue("", p_path + coStart1000KilderExe + " \"%1\"");
				rkCommand.Close();
				rkOpen.Close();
				rkShell.Close();
				rk.Close();
				CodeAccessPermission.RevertAssert();
				r = null;
			}
			catch(Exception ex)
			{
				clsLog.debug(ex.Message + " - " + ex.StackTrace);
			}
		}

		
		/// <summary>
		/// Check and fix whether the Application starts with Windows.
		/// </summary>
		/// <param name="p_appData">Application Data, containing whether the application should start with Windows or not.</param>
		/// <param name="p_apppath">The path to the executable (without param).</param>
		internal static void CheckAndFixStartWithWindows(ref AppData p_appData, string p_apppath)
		{
			// Walks down to Software\Microsoft\Windows\CurrentVersion\Run for the current user,
			// opening only Run writable; if any level is missing nothing changes.
			RegistryKey rkSoftware = Registry.CurrentUser.OpenSubKey("Software");
			if (rkSoftware != null)
			{
				RegistryKey rkMicrosoft = rkSoftware.OpenSubKey("Microsoft");
				if (rkMicrosoft != null)
				{
					RegistryKey rkWindows = rkMicrosoft.OpenSubKey("Windows");
					if (rkWindows != null)
					{
						RegistryKey rkCurrentVersion = rkWindows.OpenSubKey("CurrentVersion");
						if (rkCurrentVersion != null)
						{
							RegistryKey rkRun = rkCurrentVersion.OpenSubKey("Run",true);
							if (rkRun != null)
							{
								// The value is named ApplicationName and is rewritten on every
								// call, so a moved executable path is picked up.
								if (p_appData.StartWithWindows)
								{
									rkRun.SetValue(ApplicationName, p_apppath);
								}
								else
								{
									// DeleteValue throws for a missing value, so the value is
									// deleted only when it exists.
									if (rkRun.GetValue(ApplicationName) != null)
									{
										rkRun.DeleteValue(ApplicationName);
									}
								}
								rkRun.Close();
							}
							rkCurrentVersion.Close();
						}
						rkWindows.Close();
					}
					rkMicrosoft.Close();
				}
				rkSoftware.Close();
			}
		}

		/// <summary>
		/// Determine if the program is registered.
		/// </summary>
		/// <returns>True if program is registered.</returns>
		internal static bool isRegistered()
		{
			// Stays false unless the code and name exist under Software, coQuameTixKeyname,
			// ApplicationName for the current user, are both non-empty and pass
			// validateRegistrationCode.
			bool res = false;
            string regCode = "";
            string name = "";
			
			RegistryKey rkSoftware	 = Registry.CurrentUser.OpenSubKey("Software");
            if (rkSoftware != null)
            {
				RegistryKey rkQuameTix = rkSoftware.OpenSubKey(coQuameTixKeyname);
				if(rkQuameTix != null)
				{
					RegistryKey rkApplication = rkQuameTix.OpenSubKey(ApplicationName);
					if(rkApplication != null)
					{
                        if (rkApplication.GetValue(coRegCodeKeyname) != null)
                        {
                            regCode = rkApplication.GetValue(coRegCodeKeyname).ToString();
                            name = rkApplication.GetValue(coNameKeyname).ToString();
                            if (regCode != null && regCode.Length > 0 && name != null && name.Length > 0)
                            {
                                res = validateRegistrationCode(name, regCode);
                            }
                        }
						rkApplication.Close();
					}
					rkQuameTix.Close();
				}
				rkSoftware.Close();
			}
			return res;
		}

		/// <summary>
		/// Creates the vendor and application keys on first use, then stores the value as a string,
		/// overwriting any earlier one.
		/// </summary>
		private static void insertVal(string p_key, string p_val)
		{
			RegistryKey rkSoftware = Registry.CurrentUser.OpenSubKey("Software", true);
			
			RegistryKey rkQuameTix = rkSoftware.OpenSubKey(coQuameTixKeyname, true);
			if(rkQuameTix == null)
			{
				rkQuameTix = rkSoftware.CreateSubKey(coQuameTixKeyname);
			}
			RegistryKey rkNewsInABox = rkQuameTix.OpenSubKey(ApplicationName, true);
			if (rkNewsInABox == null)
			{
				rkNewsInABox = rkQuameTix.CreateSubKey(ApplicationName);
			}
			rkNewsInABox.SetValue(p_key, p_val);
			rkNewsInABox.Close();
			rkQuameTix.Close();
			rkSoftware.Close();
		}

        /// <summary>
		/// Insert Registration Code.
		/// </summary>
		/// <param name="p_name">The name of the registerer</param>
		/// <param name="p_regCode">The registration code</param>
        internal static void insertRegCode(string p_name, string p_regCode)
        {
            // The name is written before the code, and isRegistered reads the name only once a
            // code is present.
            insertVal(coNameKeyname, p_name);
            insertVal(coRegCodeKeyname, p_regCode);
        }

        /// <summary>
        /// A code needs at least four dash-separated groups, reordered 1, 3, 0, 2 and compared
        /// case-sensitively with the MD5 text for the user name. For example, AAA-BBB-CCC-DDD gives
        /// BBBDDDAAACCC, and any groups after the fourth are ignored.
        /// </summary>
        internal static bool validateRegistrationCode(string p_userName, string p_regCode)
        {
            string[] res = null;
            if (p_userName == null || p_regCode == null || p_userName.Length == 0 || p_regCode.Length == 0)
            {
                return false;
            }
            res = p_regCode.Split('-');
            if (res == null || res.Length < 4)
            {
                return false;
            }

            string pull = res[1] + res[3] + res[0] + res[2];
            string name = QuameTix.Rss.RssFeed.getMD5(p_userName, coVerySecretPassword, true);

            if (String.Compare(pull, name, false) == 0)
            {
                return true;
            }
            return false;
        }
	}
}
