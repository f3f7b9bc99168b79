/*
 * Builds fonts for the user interface. Before Vista it prefers Segoe UI faces loaded from a Fonts
 * folder beside the executable; on Vista or later it asks the system for the named family.
 * SetupPrivateFonts loads the private collection once and keeps it in static fields, and
 * GetFontFromPrivate consults it. Each GetFont overload funnels into the three-argument version,
 * which falls back to MS Sans Serif when no font could be made. SegoeUIIfyAllControls walks a
 * control tree recursively and gives each control a Segoe UI font of the same size and style,
 * leaving fonts alone on Vista or later.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Text;

namespace MyDock
{
	public class FontUtils
	{
		#region GetFont
		//Private fonts are loaded from the Fonts folder beside the executable

		static PrivateFontCollection PrivateCollection = null;
		/// <summary>
		/// Set before anything is loaded, so later calls return the cached collection even when
		/// loading failed part way or was skipped.
		/// </summary>
		static bool PrivateFontsInitalized = false;
		static PrivateFontCollection SetupPrivateFonts()
		{
			if (PrivateFontsInitalized)
				return PrivateCollection;
			PrivateFontsInitalized = true;
			// On Vista or later PrivateCollection stays null, so this and every later call return
			// null.
			if (IsVista())
				return null; //Private Fonts Lag!		
			PrivateCollection = new PrivateFontCollection();
			string Segoe = Path.Combine(CurrentFolder, @"Fonts\segoeui.ttf");
			string SegoeB = Path.Combine(CurrentFolder, @"Fonts\segoeuib.ttf");
			string SegoeI = Path.Combine(CurrentFolder, @"Fonts\segoeuii.ttf");
			string SegoeZ = Path.Combine(CurrentFolder, @"Fonts\segoeuiz.ttf");
			// Missing files are skipped, and an error while adding a file is swallowed, keeping
			// whatever was added before it.
			try
			{
				if (File.Exists(Segoe))
					PrivateCollection.AddFontFile(Segoe);
				if (File.Exists(SegoeB))
					PrivateCollection.AddFontFile(SegoeB);
				if (File.Exists(SegoeI))
					PrivateCollection.AddFontFile(SegoeI);
				if (File.Exists(SegoeZ))
					PrivateCollection.AddFontFile(SegoeZ);
			}
			catch
			{ }

			return PrivateCollection;
		}

		public static void SegoeUIIfyAllControls(Control Control)
		{
			if (IsVista())
				return;

			SegoeUIIfyControl(Control);
			foreach (Control c in Control.Controls)
				SegoeUIIfyAllControls(c);
		}

		private static void SegoeUIIfyControl(Control Control)
		{
			Font f = SegoeUIIfyFont(Control.Font);
			if (f == null)
				return;
			Control.Font = f;
		}

		public static Font SegoeUIIfyFont(Font Font)
		{
			// GetFont gives null only when both the private lookup and the MS Sans Serif fallback
			// throw.
			Font ret = GetFont("Segoe UI", Font.Size, Font.Style);
			if (ret == null)
				ret = Font;
			// If the result is not a Segoe UI family (for example, the font was substituted), the
			// original font is kept and the new one disposed.
			if (!ret.FontFamily.Name.Contains("Segoe UI"))
			{
				// The check stops the caller's own font from being disposed when ret had already
				// fallen back to it.
				if (ret != Font)
					ret.Dispose();
				ret = Font;
			}
			return ret;
		}

		public static Font GetFont(Font Base, float Size)
		{
			return GetFont(Base.Name, Size, Base.Style);
		}

		public static Font GetFont(Font Base, FontStyle Style)
		{
			return GetFont(Base.Name, Base.Size, Style);
		}

		public static Font GetFont(string Name, float Size)
		{
			return GetFont(Name, Size, FontStyle.Regular);
		}

		public static Font GetFont(float Size, FontStyle Style)
		{
			return GetFont("Segoe UI", Size, Style);
		}

		public static Font GetFont(FontFamily FontFamily, float Size)
		{
			return GetFont(FontFamily.Name, Size, FontStyle.Regular);
		}

		public static Font GetFont(FontFamily FontFamily, float Size, FontStyle Style)
		{
			return GetFont(FontFamily.Name, Size, Style);
		}

		public static Font GetFont(string FontFamily, float Size, FontStyle Style)
		{
			// A null here means GetFontFromPrivate threw; MS Sans Serif at the same size and style
			// is tried, and if that throws too the result is null.
			Font f = GetFontFromPrivate(FontFamily, Size, Style);
			try
			{
				if (f == null)
					f = new Font("MS Sans Serif", Size, Style); //Default Windows Font on XP
			}
			catch //CLR Exception
			{ }

			return f;
		}

		public static Font GetFontFromPrivate(string FontFamily, float Size, FontStyle Style)
		{
			try
			{
				// The first call here triggers the one-time load; a null collection sends the
				// request to the system font instead.
				if (SetupPrivateFonts() == null)
					return new Font(FontFamily, Size, Style);
				if (IsVista())
					return new Font(FontFamily, Size, Style); //Private Fonts Lag!
				if (PrivateCollection == null)
					return new Font(FontFamily, Size, Style);

				FontFamily ff = null;
				// Exact, case-sensitive match against the private family names; a name not found
				// there falls through to the system font.
				foreach (FontFamily f in PrivateCollection.Families)
					if (f.Name == FontFamily)
					{
						ff = f;
						break;
					}

				if (ff == null)
					return new Font(FontFamily, Size, Style);

				return new Font(ff, Size, Style);
			}
			catch
			{
				return null;
			}
		}
		#endregion
		#region Is User Vista or 7
		static OperatingSystem osInfo = Environment.OSVersion;
		/// <summary>
		/// Checks to see if we're running under Vista or later.
		/// </summary>
		/// <returns>A bool indicating if we are running under Vista or later.</returns>
		private static bool IsVista()
		{
			// Vista reports NT major version 6, so any NT version with major 6 or above counts.
			return !(osInfo.Platform != PlatformID.Win32NT || osInfo.Version.Major < 6);
		}
		#endregion
		#region Get Information
		private static string CurrentFolder
		{
			// Folder of the running executable, the base for the Fonts folder.
			get { return new FileInfo(Application.ExecutablePath).Directory.FullName; }
		}
		#endregion
	}
}
