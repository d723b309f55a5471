/*
 * Base class of the non-form classes (clsResources, clsRegistry, clsLayout) that gives them the
 * application-wide constants the forms read from Form1000Kilder, so each value is written once.
 */
using System.Globalization;

namespace QuameTix.Newsreader
{
	internal class clsConstants
	{
		internal const string ApplicationName = Form1000Kilder.ApplicationName;

		// format for time/date-stamps in this app
		internal const string AppDateTimeFormat = Form1000Kilder.AppDateTimeFormat;

		/// <summary>
		/// The culture the reader uses for strings and templates: the user's UI culture.
		/// </summary>
		internal static CultureInfo AppCultureInfo
		{
			get { return CultureInfo.CurrentUICulture; }
		}
	}
}
