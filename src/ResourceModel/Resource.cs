/*
 * Sets the thread's UI and formatting cultures from an optional command-line language, then
 * creates the string ResourceManager and loads the application assembly into static fields. The
 * three getters turn a dotted resource path into a manifest resource name by putting the product
 * name in front of it. They return null for a null path, a missing resource or any exception while
 * loading. Initialise must run first: until then the assembly field is null, so every getter ends
 * in its catch and returns null.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Threading;

using dBadgeFirmwareUpgrade.CommandLineModel;
using dBadgeFirmwareUpgrade.Strings;

namespace dBadgeFirmwareUpgrade.ResourceModel
{
	public class Resource
	{
		private static ResourceManager stringResources;

		private static Assembly assembly;

		public Resource ()
		{
		}

		#region Public

		public static void Initialise()
		{
			// If a language was passed via the command line, then try to
			// set the application resources (string resources) to that
			// language.
			if (CommandLine.ParameterExists(CommandLine.LANGUAGE))
			{
				string language = CommandLine.GetParameter(CommandLine.LANGUAGE);
				// Both cultures are saved so that a language name the CultureInfo constructor
				// rejects leaves the thread unchanged.
				CultureInfo origUICultureInfo = Thread.CurrentThread.CurrentUICulture;
				CultureInfo origCultureInfo = Thread.CurrentThread.CurrentCulture;
				try
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
					Thread.CurrentThread.CurrentCulture = new CultureInfo(language);
				}
				catch (Exception)
				{
					Thread.CurrentThread.CurrentUICulture = origUICultureInfo;
					Thread.CurrentThread.CurrentCulture = origCultureInfo;
					// A bad language is reported but is not fatal; loading continues with the
					// original cultures.
					MessageBox.Show(SRGeneral.BadLanguage(language), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				};
			};

			stringResources = new ResourceManager(Application.ProductName + ".Resources.Strings", typeof(Resource).Assembly);
			// The getters read their resources from this assembly, which is found by the product
			// name.
			assembly = Assembly.Load(Application.ProductName);
		}

		#region Getter methods

		public static Bitmap GetBitmap(String path)
		{
			Stream iostr;
			Bitmap img = null;

			if (path == null)
			{
				return null;
			}

			try
			{
				// For example, the path "Icons.ApplicationIcon.ico" is looked up as the product
				// name followed by ".Icons.ApplicationIcon.ico".
				iostr = assembly.GetManifestResourceStream(Application.ProductName + "." + path);
				if (iostr != null)
				{
					img = (Bitmap) Bitmap.FromStream(iostr);
				}
				else
				{
					img = null;
				};
			}
			catch (Exception)
			{
				img = null;
			};
			return img;
		}

		public static Cursor GetCursor(String path)
		{
			Stream iostr;
			Cursor img = null;

			if (path == null)
			{
				return null;
			}

			try
			{
				iostr = assembly.GetManifestResourceStream(Application.ProductName + "." + path);
				if (iostr != null)
				{
					img = new Cursor(iostr);
				}
				else
				{
					img = null;
				};
			}
			catch (Exception)
			{
				img = null;
			};
			return img;
		}

		public static Icon GetIcon(String path)
		{
			Stream iostr;
			Icon img = null;

			if (path == null)
			{
				return null;
			}

			try
			{
				iostr = assembly.GetManifestResourceStream(Application.ProductName + "." + path);
				if (iostr != null)
				{
					img = new Icon(iostr);
				}
				else
				{
					img = null;
				};
			}
			catch (Exception)
			{
				img = null;
			};
			return img;
		}

		#endregion

		#endregion
	}
}
