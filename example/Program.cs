/*
 * Sets every DataPaths folder from the program folder and the user's application-data and
 * documents folders. It then loads the language, the settings script and the layout, in that
 * order, and exits with code 1 only when no layout loads. Each command-line path becomes a
 * shortcut that is imported into the loaded layout. The final categories and shortcuts are printed
 * with their resolved targets and icon sizes.
 */
using System;
using System.Drawing;
using System.IO;
using MyDock;
using MyDock.Data;
using MyDock.Shell;

namespace MyDockExample
{
	/// <summary>
	/// A dock program's start-up through the library: it fills the data folder paths, loads the
	/// language, settings script and layout, imports each path on its command line as a shortcut,
	/// and prints the layout.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] Args)
		{
			// All paths are assigned before any DataUtils load, because the loaders read their
			// files from these folders.
			DataPaths.CurrentFolder = Utils.CurrentFolder;
			DataPaths.COMMON_DATA = Path.Combine(Utils.CurrentFolder, "data");
			DataPaths.COMMON_DATA_SHORTCUTS = Path.Combine(DataPaths.COMMON_DATA, "Shortcuts");
			DataPaths.COMMON_DATA_SHORTCUTS_SAMPLE = Path.Combine(DataPaths.COMMON_DATA, "SampleShortcuts");
			DataPaths.COMMON_DATA_ADDLDEFAULTSHORTCUTS = Path.Combine(DataPaths.COMMON_DATA, "AdditionalShortcuts");
			DataPaths.USER_DATA = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Error.ProgramDataPath);
			DataPaths.USER_DATA_ADDLDEFAULTSHORTCUTS = Path.Combine(DataPaths.USER_DATA, "AdditionalShortcuts");
			DataPaths.USERDOCUMENTS = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "MyDock");
			DataPaths.USERDOCUMENTS_BACKUPS = Path.Combine(DataPaths.USERDOCUMENTS, "Backups");

			// A missing language or settings script is reported but is not fatal; only the layout
			// is required.
			if (!DataUtils.LoadLanguage())
				Console.WriteLine("Language not loaded: " + DataUtils.LastException);
			DataUtils.LoadSettingsScript();
			if (DataUtils.SettingsScriptData == null)
				Console.WriteLine("Settings script not loaded: " + DataUtils.LastException);
			if (DataUtils.LoadDockContents() == null)
			{
				Console.WriteLine("Layout not loaded: " + DataUtils.LastException);
				return 1;
			}

			if (Args.Length > 0)
			{
				DockShortcutList Import = new DockShortcutList();
				foreach (string Arg in Args)
				{
					DockShortcutData Shortcut = new DockShortcutData();
					// Relative arguments are made absolute against the working directory before
					// the link and its title are read.
					Shortcut.Link = LinkUtils.LoadLink(Path.GetFullPath(Arg));
					Shortcut.Title = LinkUtils.GetLinkTitle(Path.GetFullPath(Arg));
					Import.Shortcuts.Add(Shortcut);
				}
				// The import updates DataUtils.DockData, which the listing below reads.
				DataUtils.Misc_ImportShortcutsToExistingDockData(Import);
				if (DataUtils.LastException != "")
					Console.WriteLine("Layout not saved: " + DataUtils.LastException);
			}

			foreach (DockCategoryData Category in DataUtils.DockData.Categories)
			{
				Console.WriteLine(Category.IsSeparator ? "----" : "[" + Category.Title + "]");
				foreach (DockShortcutData Shortcut in Category.Items)
				{
					// Reading Icon.Bitmap draws the icon; a null bitmap is printed as none.
					Bitmap Icon = Shortcut.Link.Icon.Bitmap;
					Console.WriteLine("  " + Shortcut.Title + "  ->  " + Shortcut.Link.TargetPathResolved + "  (icon: "
						+ (Icon == null ? "none" : Icon.Width + "x" + Icon.Height) + ")");
				}
			}
			return 0;
		}
	}
}
