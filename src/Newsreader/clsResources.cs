/*
 * Serves localised strings, HTML templates, images and icons from the executing assembly, choosing
 * the language through AppCultureInfo. One shared instance, made lazily by getInstance, owns the
 * ResourceManager for strings. Templates, images and icons are read as embedded manifest resources
 * through getFileResource, which tries a language-suffixed name before the plain one. Icons are
 * kept in a static table, so each one is built only once.
 */
using System;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Collections;

namespace QuameTix.Newsreader
{
	internal class clsResources : clsConstants
	{
		private ResourceManager prResMngr;
		private static clsResources prResources;
        /// <summary>
        /// Cache of built icons keyed by resource name, created on the first getIcon call.
        /// </summary>
        private static Hashtable prIcons;

		/// <summary>
		/// Creates the resources object.
		/// </summary>
		private clsResources()
		{
			prResMngr = new ResourceManager("QuameTix.Newsreader.NewsInABox", System.Reflection.Assembly.GetExecutingAssembly());
		}
	
		/// <summary>
		/// Gets the single resources object.
		/// </summary>
		internal static clsResources getInstance()
		{
			// The instance is created on first use and every later call returns the same one.
			if(prResources == null)
			{
				prResources = new clsResources(); 
			}
			return prResources;
		}

		/// <summary>
		/// Returns a stream representing the requested resource.
		/// </summary>
		/// <param name="p_resName"></param>
		/// <returns></returns>
		internal System.IO.Stream getTemplate(string p_resName)
		{
			return getFileResource(p_resName, "HTML");
		}

		/// <summary>
		/// Gets the image from resource.
		/// </summary>
		/// <param name="p_resName">Name of the picture in resources, without Culture endings.</param>
		/// <returns>The image</returns>
		internal Image getImage(string p_resName)
		{
			// Image.FromStream needs its stream to stay open while the image is used, so the
			// stream is not closed here.
			return Image.FromStream(getFileResource(p_resName, "Grafik"));
		}

		/// <summary>
		/// Gets the icon from resource.
		/// </summary>
		/// <param name="p_resName">Name of the icon in resources, without Culture endings.</param>
		/// <returns>The image</returns>
		internal Icon getIcon(string p_resName)
		{
            if (prIcons == null)
            {
                prIcons = new Hashtable();
            }
            Icon resIcon = null;
            if (prIcons.ContainsKey(p_resName))
            {
                resIcon = (Icon)prIcons[p_resName];
            }
            else
            {
                resIcon = new Icon(getFileResource(p_resName, "Grafik"));
            }
            // Storing again on a hit changes nothing; every caller asking for a name gets the same
            // Icon object, so none of them should dispose it.
            prIcons[p_resName] = resIcon;
            return resIcon;
		}

        /// <summary>
        /// Gets a file from the embedded resources.
        /// </summary>
        /// <param name="p_resName">Resource name</param>
        /// <param name="p_dir">Directory (HTML/Grafik)</param>
        /// <returns>Stream containing requested resource</returns>
        private Stream getFileResource(string p_resName, string p_dir)
        {
            Assembly a = Assembly.GetExecutingAssembly();
            // Splits at the last dot, so index.html under a German culture is looked up as
            // QuameTix.Newsreader.HTML.index_de.html and then as
            // QuameTix.Newsreader.HTML.index.html. Names without a dot are tried only unsuffixed,
            // and null is returned when nothing matches.
            int pointIdx = p_resName.LastIndexOf(".");
            string name = "";
            Stream s = null;
            if (pointIdx > -1)
            {
                name = "QuameTix.Newsreader." + p_dir + "." + p_resName.Substring(0,pointIdx) + "_" + AppCultureInfo.TwoLetterISOLanguageName + p_resName.Substring(pointIdx);
                s = a.GetManifestResourceStream(name);
                if (s == null)
                {
                    clsLog.debug("resName:" + name + " not found.");
                    name = "QuameTix.Newsreader." + p_dir + "." + p_resName;
                    s = a.GetManifestResourceStream(name);
                }
            }
            else
            {
                name = "QuameTix.Newsreader." + p_dir + "." + p_resName;
                s = a.GetManifestResourceStream(name);
            }
            return s;
        }

		/// <summary>
		/// Gets a resource string in the desired language. The
		/// desired language is determined by the main window, since
		/// the language may be user-controlled.
		/// </summary>
		/// <param name="p_resName">The name of the resource that should be loaded.</param>
		/// <returns>A specific string in a specific language.</returns>
		internal string getString(string p_resName)
		{
			// A missing key yields visible placeholder text instead of null. A found text has its
			// <ApplicationName> token filled in, and any written \n pairs are turned into real
			// line breaks.
			string s = prResMngr.GetString(p_resName, AppCultureInfo);

			if(s != null)
			{
				s = s.Replace("<ApplicationName>", ApplicationName);
                s = s.Replace("\\n", "\n");
			}
			else
			{
				s = "Missing resource:" + p_resName;
			}
			return s;
		}
	}
}
