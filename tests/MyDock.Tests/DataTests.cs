/*
 * Exercises the dock data layer against throwaway folders. Each test gets a unique root under the
 * temp folder, with the static DataPaths pointed into it and the static DataUtils state cleared,
 * so nothing leaks between tests. Helpers build shortcuts whose target files really exist, layouts
 * built from category IDs, and serialized shortcut lists. The tests cover loading the layout with
 * its fallbacks, saving with a backup, named backups, resetting, shortcut files, import, language
 * lookup, settings script elements, desktop exclusions and category icon lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MyDock.Data;
using Xunit;

namespace MyDock.Tests
{
	/// <summary>
	/// Each test points DataPaths at folders of its own, COMMON_DATA at a copy of the shipped data/.
	/// </summary>
	public class DataTests : IDisposable
	{
		/// <summary>
		/// A fresh GUID-named root per instance; xUnit builds a new instance for every test, so
		/// each test writes to its own tree.
		/// </summary>
		string Root = Path.Combine(Path.GetTempPath(), "mydock-data-" + Guid.NewGuid().ToString("N"));

		public DataTests()
		{
			DataPaths.CurrentFolder = Folder("current");
			DataPaths.COMMON_DATA = Folder("common");
			// Only the top-level files of the shipped data folder are copied; the loaders below
			// read their defaults from this copy.
			foreach (string File in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
				System.IO.File.Copy(File, Path.Combine(DataPaths.COMMON_DATA, Path.GetFileName(File)));
			DataPaths.COMMON_DATA_SHORTCUTS = Folder("common/Shortcuts");
			DataPaths.COMMON_DATA_ADDLDEFAULTSHORTCUTS = Folder("common/Additional");
			DataPaths.USER_DATA = Folder("user");
			DataPaths.USER_DATA_ADDLDEFAULTSHORTCUTS = Folder("user/Additional");
			DataPaths.USERDOCUMENTS = Folder("documents");
			// The backups folder is only named here, not created, so a named save has to create it
			// before writing.
			DataPaths.USERDOCUMENTS_BACKUPS = Path.Combine(Root, "documents/Backups");
			// DataUtils keeps its state in static fields, which would otherwise carry over from
			// the previous test.
			DataUtils.DockData = null;
			DataUtils.DockLanguage = null;
			DataUtils.SettingsScriptData = null;
			DataUtils.CategoryIconsAnimated.Clear();
			DataUtils.CategoryIconsStatic.Clear();
			DataUtils.SavingDataProhibitedDueToBackupLoading = false;
		}

		public void Dispose()
		{
			// The recursive delete removes every file a test wrote under the root.
			Directory.Delete(Root, true);
		}

		string Folder(string Name)
		{
			return Directory.CreateDirectory(Path.Combine(Root, Name)).FullName;
		}

		string UserFile(string Name)
		{
			return Path.Combine(DataPaths.USER_DATA, Name);
		}

		/// <summary>
		/// Puts the target in the shared targets folder, named by the lowercased title, and writes
		/// it empty so the target exists; two shortcuts with the same title share one target file.
		/// </summary>
		DockShortcutData Shortcut(string Title, string OrderPrefix, string CategoryID, string ShortcutID)
		{
			DockShortcutData Shortcut = new DockShortcutData();
			Shortcut.Title = Title;
			Shortcut.OrderPrefix = OrderPrefix;
			Shortcut.CategoryID = CategoryID;
			Shortcut.ShortcutID = ShortcutID;
			Shortcut.Link.Target.Path = Path.Combine(Folder("targets"), Title.ToLower());
			File.WriteAllText(Shortcut.Link.Target.Path, "");
			return Shortcut;
		}

		static DockCategoryData Category(string ID, bool IsSeparator)
		{
			DockCategoryData Category = new DockCategoryData();
			Category.CategoryID = ID;
			Category.Title = ID;
			Category.IsSeparator = IsSeparator;
			return Category;
		}

		/// <summary>
		/// A category ID of "-" makes a separator; for example, Layout("-", "a", "-") gives three
		/// categories, the outer two being separators.
		/// </summary>
		static DockData Layout(params string[] IDs)
		{
			DockData Data = new DockData();
			foreach (string ID in IDs)
				Data.Categories.Add(Category(ID, ID == "-"));
			return Data;
		}

		static string[] Titles(DockCategoryData Category)
		{
			return Category.Items.Select(Item => Item.Title).ToArray();
		}

		static void SaveList(string FilePath, params DockShortcutData[] Shortcuts)
		{
			DockShortcutList List = new DockShortcutList();
			List.Shortcuts.AddRange(Shortcuts);
			ObjectSerializer.Serialize(List, FilePath);
		}

		[Fact]
		public void LoadGivesTheShippedLayoutWithDefaultAndAdditionalShortcuts()
		{
			// Zed is saved as a single-shortcut file and list.xml as a list; Mail names an unknown
			// category, so it must land in mysoftware.
			DataUtils.Misc_SaveShortcutToFile(Path.Combine(DataPaths.COMMON_DATA_SHORTCUTS, "zed.xml"), Shortcut("Zed", "", "", ""));
			SaveList(Path.Combine(DataPaths.COMMON_DATA_SHORTCUTS, "list.xml"), Shortcut("Alpha", "B", "mysoftware", ""), Shortcut("Mail", "", "unknown", ""));
			DockShortcutData Extra = Shortcut("Extra", "", "", "");
			// Duplicate shares Mail's target file, and the user copy of Extra below keeps Extra's
			// target, so both later copies must be left out.
			DockShortcutData Duplicate = Shortcut("Mail", "", "", "");
			Duplicate.Title = "Mail again";
			SaveList(Path.Combine(DataPaths.COMMON_DATA_ADDLDEFAULTSHORTCUTS, "extra.xml"), Extra, Duplicate);
			Extra.Title = "Extra again";
			DataUtils.Misc_SaveShortcutToFile(Path.Combine(DataPaths.USER_DATA_ADDLDEFAULTSHORTCUTS, "extra.xml"), Extra);
			// A string sender that Assert.Same rejects if the event is never raised.
			object Sender = "not raised";
			EventHandler Loaded = (S, E) => Sender = S;
			DataUtils.DockDataLoaded += Loaded;
			DockData Data = DataUtils.LoadDockContents();
			DataUtils.DockDataLoaded -= Loaded;

			Assert.Same(Data, Sender);
			Assert.Equal(new[] { "header", "mysoftware", "footer" }, Data.Categories.Select(C => C.CategoryID));
			// Mail and Zed, with empty order prefixes, must come before Alpha with prefix B, and
			// the additional Extra follows the defaults.
			Assert.Equal(new[] { "Mail", "Zed", "Alpha", "Extra" }, Titles(Data["mysoftware"]));
		}

		[Fact]
		public void LoadTakesTheSavedLayoutThenTheBackupThenTheDefaults()
		{
			// A valid four-category saved layout is taken as it is.
			ObjectSerializer.Serialize(Layout("one", "two", "three", "four"), UserFile("DockContents.xml"));
			Assert.Equal(4, DataUtils.LoadDockContents().Categories.Count);

			// With the main file unreadable, the backup is loaded instead.
			File.WriteAllText(UserFile("DockContents.xml"), "not xml");
			ObjectSerializer.Serialize(Layout("a", "b", "c"), UserFile("DockContentsBackup.xml"));
			Assert.Equal("a", DataUtils.LoadDockContents().Categories[0].CategoryID);

			ObjectSerializer.Serialize(Layout("a", "b"), UserFile("DockContents.xml"));
			Assert.Equal("a", DataUtils.LoadDockContents().Categories[0].CategoryID);

			// Once the backup also has only two categories the defaults come back, which shows a
			// two-category layout is never taken from either file; the previous check alone could
			// not show this, because both files began with a.
			ObjectSerializer.Serialize(Layout("a", "b"), UserFile("DockContentsBackup.xml"));
			Assert.Equal("header", DataUtils.LoadDockContents().Categories[0].CategoryID);
		}

		[Fact]
		public void LoadDropsEdgeSeparatorsOnlyFromFiveCategories()
		{
			// Edge separators are stripped from the five-category layout, leaving three, while the
			// four-category layout keeps both of its separators.
			ObjectSerializer.Serialize(Layout("-", "a", "b", "c", "-"), UserFile("DockContents.xml"));
			Assert.Equal(new[] { "a", "b", "c" }, DataUtils.LoadDockContents().Categories.Select(C => C.CategoryID));
			ObjectSerializer.Serialize(Layout("-", "a", "b", "-"), UserFile("DockContents.xml"));
			Assert.Equal(4, DataUtils.LoadDockContents().Categories.Count);
		}

		[Fact]
		public void SaveKeepsABackupAndRefusesShortLayouts()
		{
			int Saved = 0;
			EventHandler OnSaved = (S, E) => Saved++;
			DataUtils.DockDataSaved += OnSaved;
			// The second save moves the first file to DockContentsBackup.xml before writing, and
			// both saves raise DockDataSaved.
			DataUtils.DockData = Layout("a", "b", "c");
			Assert.True(DataUtils.SaveDockContents());
			DataUtils.DockData = Layout("x", "y", "z");
			DataUtils.SaveDockContents();
			DataUtils.DockDataSaved -= OnSaved;
			Assert.Equal(2, Saved);
			Assert.Contains("\"x\"", File.ReadAllText(UserFile("DockContents.xml")));
			Assert.Contains("\"a\"", File.ReadAllText(UserFile("DockContentsBackup.xml")));

			// A two-category layout is refused with a message in LastException, and the saved file
			// still holds z.
			DataUtils.DockData = Layout("x", "y");
			DataUtils.SaveDockContents();
			Assert.Equal("Invalid number of categories - Will not save", DataUtils.LastException);
			Assert.Contains("\"z\"", File.ReadAllText(UserFile("DockContents.xml")));

			DataUtils.DockData = Layout("p", "q", "r");
			// While this flag is set, saving does nothing, again leaving z in place.
			DataUtils.SavingDataProhibitedDueToBackupLoading = true;
			DataUtils.SaveDockContents();
			Assert.Contains("\"z\"", File.ReadAllText(UserFile("DockContents.xml")));
		}

		[Fact]
		public void NamedBackupsAreSavedAndListedWithTheirSettings()
		{
			DataUtils.DockData = Layout("a", "b", "c");
			// Characters not allowed in file names are dropped, so my?back:up* is saved as
			// mybackup.xml; a name made only of such characters fails.
			Assert.True(DataUtils.SaveDockContents("my?back:up*"));
			Assert.True(DataUtils.SaveDockContents("plain"));
			Assert.False(DataUtils.SaveDockContents("?\\/:*<>|"));
			Assert.True(File.Exists(Path.Combine(DataPaths.USERDOCUMENTS_BACKUPS, "mybackup.xml")));
			// GetBackupsList lists a backup only when a _Settings companion file exists, so plain
			// is left out and the settings file itself is not listed.
			ObjectSerializer.Serialize(new DockBackupSettings(), Path.Combine(DataPaths.USERDOCUMENTS_BACKUPS, "mybackup_Settings.xml"));
			Assert.Equal(new[] { "mybackup" }, DataUtils.GetBackupsList());
		}

		[Fact]
		public void ResetRemovesTheSavedLayoutAndItsBackup()
		{
			DataUtils.DockData = Layout("a", "b", "c");
			// The second save is the one that creates the backup file.
			DataUtils.SaveDockContents();
			DataUtils.SaveDockContents();
			Assert.True(File.Exists(UserFile("DockContentsBackup.xml")));
			DataUtils.ResetDockContents();
			Assert.False(DataUtils.User_CheckDockContentsExists());
		}

		[Fact]
		public void ShortcutsAreWrittenAndReadBack()
		{
			string FilePath = Path.Combine(Root, "one.xml");
			// The shortcut ID and the target path must survive the round trip.
			Assert.True(DataUtils.Misc_SaveShortcutToFile(FilePath, Shortcut("Editor", "C", "tools", "ed")));
			DockShortcutData Read = DataUtils.Misc_LoadShortcutFromFile(FilePath);
			Assert.Equal("ed", Read.ShortcutID);
			Assert.Equal(Path.Combine(Root, "targets", "editor"), Read.Link.Target.Path);
			SaveList(FilePath, Shortcut("One", "", "", ""), Shortcut("Two", "", "", ""));
			Assert.Equal(new[] { "One", "Two" }, DataUtils.Misc_LoadShortcutListFromFile(FilePath).Shortcuts.Select(S => S.Title));
			// A missing file gives null rather than an exception, with the reason placed in
			// LastException.
			Assert.Null(DataUtils.Misc_LoadShortcutFromFile(Path.Combine(Root, "missing.xml")));
			Assert.StartsWith("File not found", DataUtils.LastException);
		}

		[Fact]
		public void ImportPutsShortcutsIntoTheirCategoriesAndSaves()
		{
			DataUtils.DockData = Layout("header", "tools", "mysoftware", "footer");
			DataUtils.DockData["tools"].Items.Add(Shortcut("Old", "", "tools", "ed"));
			DataUtils.DockData["tools"].Items.Add(Shortcut("Last", "", "tools", ""));
			DockShortcutList Import = new DockShortcutList();
			// TOOLS matches the tools category regardless of case, and its ID ed matches Old, so
			// Editor must take Old's place ahead of Last.
			Import.Shortcuts.Add(Shortcut("Editor", "", "TOOLS", "ed"));
			// An empty or unknown category sends the shortcut to mysoftware.
			Import.Shortcuts.Add(Shortcut("Blank", "", "", ""));
			Import.Shortcuts.Add(Shortcut("Unknown", "", "nowhere", ""));
			Assert.True(DataUtils.Misc_ImportShortcutsToExistingDockData(Import));
			Assert.Equal(new[] { "Editor", "Last" }, Titles(DataUtils.DockData["tools"]));
			Assert.Equal(new[] { "Blank", "Unknown" }, Titles(DataUtils.DockData["mysoftware"]));
			Assert.Contains("Editor", File.ReadAllText(UserFile("DockContents.xml")));

			// Without a mysoftware category, Blank and Unknown each become a single-shortcut
			// category inserted after the separator and before tools, so four categories grow to
			// six.
			DataUtils.DockData = Layout("header", "-", "tools", "footer");
			Import.Shortcuts.RemoveAt(0);
			DataUtils.Misc_ImportShortcutsToExistingDockData(Import);
			List<DockCategoryData> Categories = DataUtils.DockData.Categories;
			Assert.Equal(6, Categories.Count);
			Assert.True(Categories[2].IsSingleShortcut);
			Assert.Equal("Blank", Categories[2].Title);
			Assert.Equal("Unknown", Categories[3].Title);
			Assert.Equal("tools", Categories[4].CategoryID);
		}

		[Fact]
		public void LanguageIsLoadedAndLookedUp()
		{
			Assert.True(DataUtils.LoadLanguage());
			// The shipped language file gives Cancel at index 1.
			Assert.Equal("Cancel", DataUtils.DockLanguage.Get(1));

			string LanguagePath = Path.Combine(DataPaths.COMMON_DATA, "Default.lang.xml");
			// Index 0 has a translation, index 1 is absent, and index 2 has a blank translation.
			File.WriteAllText(LanguagePath, "<language><word index='0'><original>Open</original><translated>Ouvrir</translated></word>"
				+ "<word index='2'><original>Close|now</original><translated> </translated></word></language>");
			Assert.True(DataUtils.LoadLanguage());
			Assert.Equal("Ouvrir", DataUtils.DockLanguage.Get(0));
			// Absent indexes and out-of-range ones, negative ones included, give an empty string.
			Assert.Equal("", DataUtils.DockLanguage.Get(1));
			// A blank translation falls back to the original, with each | turned into a line
			// break.
			Assert.Equal("Close\nnow", DataUtils.DockLanguage.Get(2));
			Assert.Equal("", DataUtils.DockLanguage.Get(3));
			Assert.Equal("", DataUtils.DockLanguage.Get(-1));

			File.WriteAllText(LanguagePath, "<language></language>");
			// A language with no words fails to load and clears DockLanguage.
			Assert.False(DataUtils.LoadLanguage());
			Assert.Null(DataUtils.DockLanguage);
		}

		/// <summary>
		/// Properties that the settings script elements find by name; an element bound to Position
		/// stores its ValueEx in PositionEx.
		/// </summary>
		public class Settings
		{
			public int AutoHide { get; set; }
			public int Position { get; set; }
			public string PositionEx { get; set; }
		}

		[Fact]
		public void SettingsScriptElementsReadAndWriteSettings()
		{
			DataUtils.LoadSettingsScript();
			SettingGroup Group = DataUtils.SettingsScriptData.SettingCategories[0].SettingGroups[0];
			SettingUIElement Element = Group.SettingUIElements[0];
			Assert.Equal(SettingUIElement.UIElementType.Setting, Element.Type);
			string[] Names = { "color", "lnk", "sep", "txt", "txtcat", "about", "animatedimage", "hdr", "img", "LocationSpecial", "other" };
			// hdr maps to Text and LocationSpecial maps to Setting; any unlisted name gives
			// Unknown.
			Assert.Equal(new[] { "Color", "Link", "Separator", "Text", "TextCat", "About", "AnimatedImage", "Text", "Image", "Setting", "Unknown" },
				Names.Select(Name => { SettingUIElement E = new SettingUIElement(); E.TypeString = Name; return E.Type.ToString(); }));

			Settings Values = new Settings();
			Assert.False(Element.IsChecked(Values));
			// The first script element is bound to AutoHide with the value 1.
			Element.SetChecked(Values);
			Assert.Equal(1, Values.AutoHide);
			Assert.True(Element.IsChecked(Values));

			SettingUIElement Ex = new SettingUIElement();
			Ex.TypeString = "set";
			Ex.OptionProperty = "Position";
			Ex.ValueEx = "left";
			// With ValueEx set, SetChecked writes PositionEx and leaves Position at 0, and
			// IsChecked reads the same property.
			Ex.SetChecked(Values);
			Assert.Equal("left", Values.PositionEx);
			Assert.Equal(0, Values.Position);
			Assert.True(Ex.IsChecked(Values));

			// A group with no check function is visible.
			Assert.True(Group.IsVisible(Values));
			Group.VisibleCheckFn = "AutoHide";
			Group.VisibleCheckCond = 1;
			Ex.VisibleCheckFn = "Position";
			Ex.VisibleCheckCond = 1;
			Assert.True(Group.IsVisible(Values));
			// Position is 0, not the condition 1, so the element is hidden.
			Assert.False(Ex.IsVisible(Values));
			Ex.VisibleCheckFn = "PositionEx";
			Ex.VisibleCheckCond = 0;
			// PositionEx holds left, which does not match condition 0, so the element stays
			// hidden.
			Assert.False(Ex.IsVisible(Values));
		}

		[Fact]
		public void DesktopExclusionsAreLoaded()
		{
			DesktopShortcutExclusionList Exclusions = DataUtils.LoadExclusions();
			// The shipped exclusion list holds a single partial-match entry.
			Assert.Equal("Uninstall", Exclusions.Shortcuts.Single().FileName_PartialMatch);
		}

		[Fact]
		public void CategoryIconsAreListedOnce()
		{
			// Only .png files count, matched regardless of case; Icons files go to the animated
			// list and AdditionalIcons files to the static one, as paths relative to the current
			// folder.
			File.WriteAllText(Path.Combine(Folder("current/Icons"), "spin.png"), "");
			File.WriteAllText(Path.Combine(Folder("current/Icons"), "notes.txt"), "");
			File.WriteAllText(Path.Combine(Folder("current/AdditionalIcons"), "Star.PNG"), "");
			DataUtils.SetupAnimationIconsList();
			// The second call must not add the same icons again.
			DataUtils.SetupAnimationIconsList();
			Assert.Equal(new[] { "Icons\\spin.png" }, DataUtils.CategoryIconsAnimated);
			Assert.Equal(new[] { "AdditionalIcons\\Star.PNG" }, DataUtils.CategoryIconsStatic);
		}
	}
}
