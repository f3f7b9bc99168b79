using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MyDock.Data
	{
		/// <summary>
		/// Some constants and static methods to do with data.
		/// Also contains references to main task data.
		/// Note that this class is horrifically oversized and badly needs some methods moving out of it.
		/// </summary>
		public class DataUtils
			{
				// Status
				public const Int32 MinimumNumberOfCategories = 3;	// Dock requires at least 3 categories (Header, one or more normal categories, footer)
				// Most recently loaded data about using the dock, basically everything required to run the dock, except BaseSettings and BaseCategories
				public static DockData									DockData						= null;
				// Previously loaded data about how the dock should be defaulted, this provides base data about categories that dictate what shortcuts may be imported
				public static SettingsScript						SettingsScriptData	= null;
				// Previously loaded language data, which can be changed to support multiple languages.
				public static DockLanguageDictionaryFast DockLanguage	= null;
				// If filesystem access failed, this contains a text version of the exception error.
				// Normal Save/Load operations will try to continue after this failure, but should be tested to ensure no critical abort is needed.
				public static string									LastException				= "";
				// Reference to available icons
				public static List<string>							CategoryIconsAnimated = new List<string>();
				public static List<string>							CategoryIconsStatic = new List<string>();
				// Status of operations
				public static Boolean SavingDataProhibitedDueToBackupLoading = false;

				/// <summary>
				/// Returns the current folder data files are stored in
				/// </summary>
				public static String CurrentFolder
					{
						get
							{
								return DataPaths.CurrentFolder;
							}
					}

				/// <summary>
				/// Returns the path that data files that should be accessible from all user accounts should be stored in.
				/// </summary>
				public static String COMMON_DATA
					{
						get
							{
								return DataPaths.COMMON_DATA;
							}
					}

				/// <summary>
				/// Returns the default shortcut folder
				/// </summary>
				public static String COMMON_DATA_SHORTCUTS
					{
						get
							{
								return DataPaths.COMMON_DATA_SHORTCUTS;
							}
					}

				/// <summary>
				/// Returns the default shortcut folder containing sample shortcuts
				/// </summary>
				public static String COMMON_DATA_SHORTCUTS_SAMPLE
					{
						get
							{
								return DataPaths.COMMON_DATA_SHORTCUTS_SAMPLE;
							}
					}

				/// <summary>
				/// Returns the default shortcut folder containing additional default shortcuts
				/// </summary>
				public static String COMMON_DATA_ADDLDEFAULTSHORTCUTS
					{
						get
							{
								return DataPaths.COMMON_DATA_ADDLDEFAULTSHORTCUTS;
							}
					}

				/// <summary>
				/// Returns the path that data files that should be accessible from one user account should be stored in.
				/// </summary>
				public static String USER_DATA
					{
						get
							{
								return DataPaths.USER_DATA;
							}
					}

				/// <summary>
				/// Returns the folder user defined shortcut files are in
				/// </summary>
				public static String USER_DATA_ADDLDEFAULTSHORTCUTS
					{
						get
							{
								return DataPaths.USER_DATA_ADDLDEFAULTSHORTCUTS;
							}
					}

				/// <summary>
				/// Returns the users documents folder, a place to save small files that don't need to be shared with other users.
				/// </summary>
				public static String USERDOCUMENTS
					{
						get
						{
							return DataPaths.USERDOCUMENTS;
						}
					}

				/// <summary>
				/// Returns the users backup/restore points folder
				/// </summary>
				public static String USERDOCUMENTS_BACKUPS
					{
						get
						{
							return DataPaths.USERDOCUMENTS_BACKUPS;
						}
					}

				/// <summary>
				/// Accesses the most recently loaded dock data, null if that hasn't happened.
				/// </summary>
				/// <returns>
				/// Dock object
				/// </returns>
				public static DockData GetData()
					{
						return DataUtils.DockData;
					}

				/// <summary>
				/// Perform startup checks regarding the existance of required system folders.
				/// </summary>
				public static void CreateFolders()
					{
						// Failures are swallowed here. A missing folder surfaces later, as a
						// LastException from the load or save that needed it.
						try
							{
								Boolean Exists = Directory.Exists(DataUtils.USER_DATA);
								if (!(Exists))
									{
										Directory.CreateDirectory(DataUtils.USER_DATA);
									}
								Exists = Directory.Exists(DataUtils.COMMON_DATA);
								if (!(Exists))
									{
										Directory.CreateDirectory(DataUtils.COMMON_DATA);
									}
							}
						catch (Exception)
							{
							}
					}

				/// <summary>
				/// Called once to load the settings script
				/// </summary>
				public static void LoadSettingsScript()
					{
						DataUtils.SettingsScriptData = DataUtils.Default_LoadSettingsScript();
					}

				/// <summary>
				/// Loads the most recently saved dock data, either from the users settings, the users backup or the initially installed common settings.
				/// </summary>
				public static DockData LoadDockContents_Simple()
					{
						// Create the data folders if they don't already exist.
						DataUtils.CreateFolders();

						// Load the last dock contents (likely them most recently saved as the taskbar was destroyed)
						DataUtils.DockData = User_LoadDockContents(false);
						// If it failed to load, load the previous version (to guard against the file mysteriously having contents but not being XML)
						if (DataUtils.DockData == null)
							{
								DataUtils.DockData = User_LoadDockContents(true);
							}
						// If the data was NOT loaded load the default data:
						if (DataUtils.DockData == null)
							{
								DataUtils.DockData = DataUtils.Default_LoadCategories();
							}

						// The sender is the loaded DockData. It is null when the user file, the
						// backup and the defaults all failed to load, and the event is still
						// raised in that case.
						if (DataUtils.DockDataLoaded != null)
							{
								DataUtils.DockDataLoaded(DataUtils.DockData, new EventArgs());
							}
						return DataUtils.DockData;
					}

				/// <summary>
				/// Called to indicate a function DataUtils.LoadDockContents has succeeded.
				/// </summary>
				public static event EventHandler DockDataLoaded;

				/// <summary>
				/// Loads the most recently saved dock data, either from the users settings, the users backup or the initially installed common settings.
				/// </summary>
				public static DockData LoadDockContents()
					{
						// Create the data folders if they don't already exist.
						DataUtils.CreateFolders();

						DataUtils.SetupAnimationIconsList();

						// Load the last dock contents (likely them most recently saved as the taskbar was destroyed)
						DataUtils.DockData = User_LoadDockContents(false);
						// If it failed to load, load the previous version (to guard against the file mysteriously having contents but not being XML)
						if (DataUtils.DockData != null)
							{
								// A saved layout with fewer than MinimumNumberOfCategories
								// categories is treated as unusable and dropped, so the backup
								// copy is tried next instead of running a dock with no header,
								// body and footer.
								if (DataUtils.DockData.Categories.Count < DataUtils.MinimumNumberOfCategories)
									{
										DataUtils.DockData = null;
									}
							}
						if (DataUtils.DockData == null)
							{
								DataUtils.DockData = User_LoadDockContents(true);
								if (DataUtils.DockData != null)
									{
										// The backup copy gets the same category-count check; if
										// it also fails, the installed defaults are loaded below.
										if (DataUtils.DockData.Categories.Count < DataUtils.MinimumNumberOfCategories)
											{
												DataUtils.DockData = null;
											}
									}
							}
						// If the data was NOT loaded load the default data:
						if (DataUtils.DockData == null)
							{
								DataUtils.DockData = DataUtils.Default_LoadCategories();

								if (DataUtils.DockData != null)
									{
										// Default categories arrive empty, so the shortcuts from
										// the common shortcut folder are inserted into them. A
										// user layout that loaded is left as it was saved.
										DataUtils.Default_InsertItems(DataUtils.Default_LoadItems());
									}
							}

						if (DataUtils.DockData != null)
							{
								// Edge separators are trimmed only when there are at least 5
								// categories, so removing up to two still leaves the 3 the dock
								// requires. For example, 5 categories with a separator at each end
								// leave 3.
								if (DataUtils.DockData.Categories.Count >= 5)
									{
										if (DataUtils.DockData.Categories[0].IsSeparator == true)
											{
												DataUtils.DockData.Categories.RemoveAt(0);
											}
										// The last index is read again after the first removal,
										// because removing index 0 shifts every later category
										// down by one.
										if (DataUtils.DockData.Categories[DataUtils.DockData.Categories.Count - 1].IsSeparator == true)
											{
												DataUtils.DockData.Categories.RemoveAt(DataUtils.DockData.Categories.Count - 1);
											}
									}
							}

						if (DataUtils.DockDataLoaded != null)
							{
								DataUtils.DockDataLoaded(DataUtils.DockData, new EventArgs());
							}
						return DataUtils.DockData;
					}

				/// <summary>
				/// Load the most recent language
				/// </summary>
				public static Boolean LoadLanguage()
					{
						DataUtils.DockLanguage = new DockLanguageDictionaryFast(DataUtils.Default_LoadLanguage());
						// A dictionary built from a null or incomplete language file reports
						// itself invalid. DockLanguage is then left null rather than half usable.
						if (!(DataUtils.DockLanguage.Valid))
							{
								DataUtils.DockLanguage = null;
							}
						return (DataUtils.DockLanguage != null);
					}

				/// <summary>
				/// Removes previously saved dock contents backup files.
				/// </summary>
				public static void ResetDockContents()
					{
						String FilePath = Path.Combine(DataUtils.USER_DATA, "DockContents.xml");
						String BackupPath = Path.Combine(DataUtils.USER_DATA, "DockContentsBackup.xml");
						try
							{
								if (File.Exists(FilePath))
									{
										File.Delete(FilePath);
									}
							}
						catch (Exception)
							{
							}
						try
							{
								if (File.Exists(BackupPath))
									{
										File.Delete(BackupPath);
									}
							}
						catch (Exception)
							{
							}
					}

				/// <summary>
				/// Enumerate the possible static and animated icon files
				/// </summary>
				public static void SetupAnimationIconsList()
					{
						// The lists are filled only while both are empty, so repeated calls do not
						// add duplicates. A failed first enumeration leaves them empty, and a
						// later call tries again.
						if (DataUtils.CategoryIconsAnimated.Count == 0 && DataUtils.CategoryIconsStatic.Count == 0)
							{
								String PathSearch;
								String AdditionalDir;
								AdditionalDir = "Icons";
								PathSearch = Path.Combine(DataUtils.CurrentFolder, AdditionalDir);
								try
									{
										FileInfo[] TLFiles;
										TLFiles = new DirectoryInfo(PathSearch).GetFiles();
										for (int Index = 0; Index < TLFiles.Length; Index++)
											{
												if (TLFiles[Index].Name.ToLower().EndsWith(".png"))
													{
														// Entries are stored relative to CurrentFolder, such
														// as "Icons\name.png", with the file name keeping
														// its original case.
														DataUtils.CategoryIconsAnimated.Add(AdditionalDir + "\\" + TLFiles[Index].Name);
													}
											}
									}
								catch (Exception)
									{
									}
								AdditionalDir = "AdditionalIcons";
								PathSearch = Path.Combine(DataUtils.CurrentFolder, AdditionalDir);
								try
									{
										FileInfo[] TLFiles;
										TLFiles = new DirectoryInfo(PathSearch).GetFiles();
										for (int Index = 0; Index < TLFiles.Length; Index++)
											{
												if (TLFiles[Index].Name.ToLower().EndsWith(".png"))
													{
														DataUtils.CategoryIconsStatic.Add(AdditionalDir + "\\" + TLFiles[Index].Name);
													}
												}
									}
								catch (Exception)
									{
									}
							}
					}

				/// <summary>
				/// Called to indicate a function DataUtils.SaveDockContents has succeeded.
				/// </summary>
				public static event EventHandler DockDataSaved;

				/// <summary>
				/// Saves the most recently loaded dock data to the users settings.
				/// </summary>
				public static Boolean SaveDockContents()
					{
						// Create the data folders if they don't already exist.
						DataUtils.CreateFolders();

						// Save to folder. A failed save returns false without raising the event;
						// LastException tells why.
						if (!DataUtils.User_SaveDockContents())
							return false;
						if (DataUtils.DockDataSaved != null)
							{
								DataUtils.DockDataSaved(null, new EventArgs());
							}
						return true;
					}

				/// <summary>
				/// Saves the most recently loaded dock data to the users settings.
				/// </summary>
				public static Boolean SaveDockContents(String BackupName)
					{
						// Create the data folders if they don't already exist.
						DataUtils.CreateFolders();

						// Save to folder.
						return DataUtils.User_SaveDockContents(BackupName);
					}

				/// <summary>
				/// Returns whether a saved dock contents data file or its backup exists.
				/// </summary>
				public static Boolean User_CheckDockContentsExists()
					{
						// File locations
						String FilePath = Path.Combine(DataUtils.USER_DATA, "DockContents.xml");
						String BackupPath = Path.Combine(DataUtils.USER_DATA, "DockContentsBackup.xml");
						return (File.Exists(FilePath) || File.Exists(BackupPath));
					}

				/// <summary>
				/// Attempts to load the dock contents data file, or its backup, from the user data folder
				/// </summary>
				private static DockData User_LoadDockContents(Boolean LoadFromBackup)
					{
						DockData ReturnData = null;
						// File location
						String FilePath = Path.Combine(DataUtils.USER_DATA, "DockContents.xml");
						if (LoadFromBackup == true)
							{
								FilePath = Path.Combine(DataUtils.USER_DATA, "DockContentsBackup.xml");
							}
						try
							{
								// LastException is cleared at the start of each load, so
								// afterwards it describes only this call.
								LastException = "";
								if (File.Exists(FilePath))
									{
										ReturnData = (DockData)ObjectSerializer.Deserialize(typeof(DockData), FilePath);
									}
								else
									{
										LastException = "File not found " + FilePath;
										System.Diagnostics.Debug.Write(LastException);
									}
							}
						catch (Exception eX)
							{
								String Message = eX.Message;
								if (eX.InnerException != null)
									Message = Message + "\n" + eX.InnerException.Message;
								LastException = "Could not read " + FilePath + "\n\n" + Message;
								System.Diagnostics.Debug.Write(LastException);
								Error.Log(LastException, eX);
							}
						return ReturnData;
					}

				/// <summary>
				/// Returns the list of backups
				/// </summary>
				public static String[] GetBackupsList()
					{
						List<String> List = new List<string>();
						if (!(Directory.Exists(DataUtils.USERDOCUMENTS_BACKUPS)))
							{
								return List.ToArray();
							}
						try
							{
								FileInfo[] TLFiles;
								TLFiles = new DirectoryInfo(DataUtils.USERDOCUMENTS_BACKUPS).GetFiles();
								for (int Index = 0; Index < TLFiles.Length; Index++)
									{
										if (!(TLFiles[Index].Name.ToLower().EndsWith(".xml")))
											continue;
										if (TLFiles[Index].Name.ToLower().EndsWith("_Settings.xml"))
											continue;
										String SettingsText;
										// A backup is listed only if a matching "_Settings.xml"
										// file exists beside it. The lookup uses the lower-cased
										// name, which relies on the file system matching names
										// without regard to case.
										SettingsText = TLFiles[Index].Name.ToLower().Replace(".xml", "_Settings.xml");
										if (!(File.Exists(Path.Combine(DataUtils.USERDOCUMENTS_BACKUPS, SettingsText))))
											continue;
										// The returned name keeps its original case, minus the
										// extension, so it can be passed back to
										// SaveDockContents(BackupName).
										List.Add(TLFiles[Index].Name.Replace(".xml", ""));
									}
							}
						catch
							{
							}
						return List.ToArray();
					}

				/// <summary>
				/// Saves the most recently loaded dock data to the user data folder
				/// </summary>
				private static Boolean User_SaveDockContents()
					{
						return User_SaveDockContents("");
					}

				/// <summary>
				/// Saves the most recently loaded dock data to the user data folder, or to a named backup
				/// </summary>
				private static Boolean User_SaveDockContents(String BackupName)
					{
						if (BackupName != "")
							{
								// This strips characters that Windows does not allow in file
								// names, so the backup name cannot escape the backups folder or
								// fail on create. A name made up only of these characters is
								// rejected.
								BackupName = BackupName.Replace("\"", "");
								BackupName = BackupName.Replace("\\", "");
								BackupName = BackupName.Replace("/", "");
								BackupName = BackupName.Replace(":", "");
								BackupName = BackupName.Replace("?", "");
								BackupName = BackupName.Replace("*", "");
								BackupName = BackupName.Replace("<", "");
								BackupName = BackupName.Replace(">", "");
								BackupName = BackupName.Replace("|", "");
								if (BackupName == "")
									{
										return false;
									}
							}
						// While saving is prohibited, a normal save reports success without
						// writing anything. Named backups are still written.
						if (BackupName == "" && DataUtils.SavingDataProhibitedDueToBackupLoading == true)
							{
								return true;
							}
						if (DataUtils.DockData.Categories.Count == 0)
							{
								DataUtils.LastException = "No Categories - Will not save";
								return false;
							}
						// Writing a layout with too few categories would make the next
						// LoadDockContents discard it. Refusing here keeps the previous good file
						// on disk.
						if (DataUtils.DockData.Categories.Count < MinimumNumberOfCategories)
							{
								DataUtils.LastException = "Invalid number of categories - Will not save";
								return false;
							}

						String UserPath = Utils.DefaultUserProfileDirectory;
						// An empty profile path skips this check, because every string contains
						// the empty string.
						if (UserPath != "")
							{
								// The trailing backslash makes the match stop at a folder
								// boundary. For example, "C:\Users\Default\" is not contained in
								// "C:\Users\DefaultApp\...".
								if (UserPath.EndsWith("\\") == false)
									UserPath = UserPath + "\\";
								// This refuses to save when the user data folder lies inside the
								// default user profile, which would otherwise seed every new
								// account with this layout.
								if (DataUtils.USER_DATA.ToLower().Contains(UserPath.ToLower()))
									{
										DataUtils.LastException = "User data folder is the Default User - Will not save";
										return false;
									}
							}

						Boolean ReturnValue = false;
						// File location
						String FilePath = Path.Combine(DataUtils.USER_DATA, "DockContents.xml");
						if (BackupName != "")
							FilePath = Path.Combine(DataUtils.USERDOCUMENTS_BACKUPS, BackupName + ".xml");
						String BackupPath = Path.Combine(DataUtils.USER_DATA, "DockContentsBackup.xml");
						// Named backups have no rolling backup file. Only the main
						// DockContents.xml keeps a previous copy.
						if (BackupName != "")
							BackupPath = "";
						try
							{
								DataUtils.LastException = "";
								if (BackupName != "")
									Directory.CreateDirectory(USERDOCUMENTS_BACKUPS);
								// A failed backup copy is ignored, so the save itself still goes
								// ahead.
								try
									{
										if (BackupPath != "")
											{
												// The current file is copied to
												// DockContentsBackup.xml before it is overwritten.
												// If serialization leaves a broken file, the next
												// load can then fall back to the last good layout.
												if (File.Exists(FilePath))
													{
														File.Copy(FilePath, BackupPath, true);
													}
											}
									}
								catch (Exception)
									{
									}
								ObjectSerializer.Serialize(DataUtils.DockData, FilePath);
								ReturnValue = true;
							}
						catch (Exception eX)
							{
								String Message = eX.Message;
								if (eX.InnerException != null)
									Message = Message + "\n" + eX.InnerException.Message;
								DataUtils.LastException = "Could not write " + FilePath + "\n\n" + Message;
								System.Diagnostics.Debug.Write(DataUtils.LastException);
								Error.Log(DataUtils.LastException, eX);
							}
						return ReturnValue;
					}

				/// <summary>
				/// Loads dock contents data file from the common path
				/// </summary>
				private static DockData Default_LoadCategories()
					{
						DockData ReturnData = null;
						// File location
						String FilePath = Path.Combine(DataUtils.COMMON_DATA, "BaseCategories.xml");
						try
							{
								DataUtils.LastException = "";
								if (File.Exists(FilePath))
									{
										ReturnData = (DockData)ObjectSerializer.Deserialize(typeof(DockData), FilePath);
									}
								else
									{
										DataUtils.LastException = "File not found " + FilePath;
										System.Diagnostics.Debug.Write(DataUtils.LastException);
										Error.Log(DataUtils.LastException);
									}
							}
						catch (Exception eX)
							{
								String Message = eX.Message;
								if (eX.InnerException != null)
									Message = Message + "\n" + eX.InnerException.Message;
								DataUtils.LastException = "Could not read " + FilePath + "\n\n" + Message;
								System.Diagnostics.Debug.Write(DataUtils.LastException);
								Error.Log(DataUtils.LastException, eX);
							}
						return ReturnData;
					}

				/// <summary>
				/// Loads shortcut items from the common folder.
				/// </summary>
				private static DockShortcutList Default_LoadItems()
					{
						DockShortcutList Shortcuts = Default_LoadItems_Internal(DataUtils.COMMON_DATA_SHORTCUTS);
						DockShortcutList Result = Shortcuts;
						// Shortcuts from the additional default folders are added unless their
						// target is already gathered or already in the loaded categories.
						foreach (String PathSearch in new String[] { DataUtils.COMMON_DATA_ADDLDEFAULTSHORTCUTS, DataUtils.USER_DATA_ADDLDEFAULTSHORTCUTS })
							{
								List<DockShortcutData> Additional = Default_LoadItems_AdditionalFolder(PathSearch).Shortcuts;
								Default_ScreenShortcutsFromExisting(Additional, Result.Shortcuts, DataUtils.DockData.Categories);
								Result.Shortcuts.AddRange(Additional);
							}
						return Result;
					}

				/// <summary>
				/// Loads shortcut items from the given folder.
				/// </summary>
				private static DockShortcutList Default_LoadItems_Internal(String PathSearch)
					{
						DockShortcutList Shortcuts = new DockShortcutList();
						if (Shortcuts.Shortcuts == null)
							{
								Shortcuts.Shortcuts = new List<DockShortcutData>();
							}
						// An exception here stops reading the remaining files, but shortcuts
						// already gathered are kept and still sorted.
						try
							{
								if (Directory.Exists(PathSearch))
									{
										FileInfo[] TLFiles;
										TLFiles = new DirectoryInfo(PathSearch).GetFiles();
										for (int Index = 0; Index < TLFiles.Length; Index++)
											{
												if (!(TLFiles[Index].Extension.ToLower().EndsWith("xml")))
													continue;
												// Each file is tried first as a single shortcut,
												// then as a shortcut list. The failed first attempt
												// logs an error and overwrites LastException even
												// when the list load succeeds.
												DockShortcutData Shortcut = DataUtils.Misc_LoadShortcutFromFile(TLFiles[Index].FullName);
												if (Shortcut != null)
													{
														Shortcuts.Shortcuts.Add(Shortcut);
													}
												else
													{
														DockShortcutList ShortcutList = DataUtils.Misc_LoadShortcutListFromFile(TLFiles[Index].FullName);
														if (ShortcutList != null)
															{
																Shortcuts.Shortcuts.AddRange(ShortcutList.Shortcuts);
															}
													}
														
											}
									}
							}
						catch (Exception)
							{
							}
						// Sorting by name fixes the insertion order, which decides where new
						// single-shortcut categories appear.
						Shortcuts.Shortcuts.Sort(DockShortcutData.CompareShortcutByName);
						return Shortcuts;
					}

				/// <summary>
				/// Removes shortcuts from the list to screen that match a given shortcut or a shortcut in the given categories.
				/// </summary>
				private static void Default_ScreenShortcutsFromExisting(List<DockShortcutData> ShortcutsToScreen, List<DockShortcutData> ShortcutsToFindMatchesFrom, List<DockCategoryData> CategoriesToFindMatchesFrom)
					{
						// The loop runs over a copy because the list being screened is modified
						// inside the loop. Removing from a list while enumerating it would throw.
						foreach (DockShortcutData ScreeningShortcut in new List<DockShortcutData>(ShortcutsToScreen))
							{
								Boolean Removed = false;
								foreach (DockShortcutData MatchShortcut in ShortcutsToFindMatchesFrom)
									{
										// Shortcuts are matched by Link.Target.MatchString, not by
										// ID, so the same target with different IDs still counts
										// as a duplicate.
										if (ScreeningShortcut.Link.Target.MatchString == MatchShortcut.Link.Target.MatchString)
											{
												Removed = true;
												ShortcutsToScreen.Remove(ScreeningShortcut);
												break;
											}
									}
								if (Removed == true)
									continue;
								foreach (DockCategoryData Cat in CategoriesToFindMatchesFrom)
									{
										foreach (DockShortcutData MatchShortcut in Cat.Items)
											{
												if (ScreeningShortcut.Link.Target.MatchString == MatchShortcut.Link.Target.MatchString)
													{
														Removed = true;
														ShortcutsToScreen.Remove(ScreeningShortcut);
														break;
													}
											}
										if (Removed == true)
											break;
									}
							}
					}

				/// <summary>
				/// Loads shortcut items from the given additional folder.
				/// </summary>
				private static DockShortcutList Default_LoadItems_AdditionalFolder(String PathSearch)
					{
						DockShortcutList Shortcuts = new DockShortcutList();
						if (Shortcuts.Shortcuts == null)
							{
								Shortcuts.Shortcuts = new List<DockShortcutData>();
							}
						if (!(Directory.Exists(PathSearch)))
							{
								return Shortcuts;
							}
						try
							{
								FileInfo[] TLFiles;
								TLFiles = new DirectoryInfo(PathSearch).GetFiles();
								for (int Index = 0; Index < TLFiles.Length; Index++)
									{
										if (!(TLFiles[Index].Extension.ToLower().EndsWith("xml")))
											continue;
										// The try is per file, so one unreadable file skips only
										// itself and the rest of the folder is still imported.
										try
											{
												DockShortcutData Shortcut = DataUtils.Misc_LoadShortcutFromFile(TLFiles[Index].FullName);
												if (Shortcut != null)
													{
														Shortcuts.Shortcuts.Add(Shortcut);
													}
												else
													{
														DockShortcutList ShortcutList = DataUtils.Misc_LoadShortcutListFromFile(TLFiles[Index].FullName);
														if (ShortcutList != null)
															{
																Shortcuts.Shortcuts.AddRange(ShortcutList.Shortcuts);
															}
													}
											}
										catch(Exception)
											{
											}
									}
								Shortcuts.Shortcuts.Sort(DockShortcutData.CompareShortcutByName);
							}
						catch (Exception)
							{
							}
						return Shortcuts;
					}

				/// <summary>
				/// Inserts the given shortcut items into the categories of the loaded dock data.
				/// </summary>
				public static Boolean Default_InsertItems(DockShortcutList Shortcuts)
					{
						if (Shortcuts == null)
							{
								return false;
							}
						if (DataUtils.DockData == null)
							{
								return false;
							}
						// "mysoftware" is the fallback category for shortcuts whose category is
						// blank or not found. If it does not exist, each such shortcut gets its
						// own single-shortcut category.
						DockCategoryData CategoriesUncat = DataUtils.DockData["mysoftware"];

						// New single-shortcut categories go just after the first separator, each
						// one after the previous, so they keep the sorted import order.
						Int32 InsertAt = DataUtils.DockData.FindFirstSeparatorIndex();
						foreach (DockShortcutData Shortcut in Shortcuts.Shortcuts)
							{
								// Find the target category or none at all.
								DockCategoryData Category = null;
								if (Shortcut.CategoryID != "")
									Category = DataUtils.DockData[Shortcut.CategoryID];
								// If we presumed we needed a category for this shortcut, but none was found use Uncategorized
								if (Category == null)
									Category = CategoriesUncat;
								// If no category was found, wrap this shortcut in a new category.
								if (Category == null)
									{
										Category = new DockCategoryData();
										Category.IsSingleShortcut = true;
										// With no separator, InsertAt is set to Count-1 before the
										// Add, so the increment below points at the added
										// category. For example, with 4 categories: InsertAt
										// becomes 3, the new category lands at index 4, InsertAt
										// becomes 4, and the next new category is inserted at 5.
										if (InsertAt < 0)
											{
												InsertAt = DataUtils.DockData.Categories.Count - 1;
												DataUtils.DockData.Categories.Add(Category);
											}
										else
											DataUtils.DockData.Categories.Insert(InsertAt + 1, Category);
										InsertAt++;
									}
								if (Category == null)
									{
										continue;
									}
								// Insert item into category, replacing if existing.
								if (Shortcut.ShortcutID == "")
									{
										Category.Items.Add(Shortcut);
										continue;
									}
								Boolean Found = false;
								// A shortcut with a matching ID replaces the existing one in the
								// same position, so imports update entries without reordering the
								// category.
								for (Int32 Index = 0; Index < Category.Items.Count; Index++)
									{
										if (!(Category.Items[Index].ShortcutID == Shortcut.ShortcutID))
											continue;
										Found = true;
										Category.Items.RemoveAt(Index);
										Category.Items.Insert(Index, Shortcut);
										break;
									}
								if (Found == false)
									Category.Items.Add(Shortcut);
							}
						return true;
					}

				/// <summary>
				/// Attempts to load the desktop exclusions data file from the common path
				/// </summary>
				public static DesktopShortcutExclusionList LoadExclusions()
					{
						DesktopShortcutExclusionList ReturnData = null;
						// File location
						String FilePath = Path.Combine(DataUtils.COMMON_DATA, "BaseDesktopExclusions.xml");
						try
							{
								DataUtils.LastException = "";
								if (File.Exists(FilePath))
									{
										ReturnData = (DesktopShortcutExclusionList)ObjectSerializer.Deserialize(typeof(DesktopShortcutExclusionList), FilePath);
									}
								else
									{
										DataUtils.LastException = "File not found " + FilePath;
										System.Diagnostics.Debug.Write(DataUtils.LastException);
									}
							}
						catch (Exception eX)
							{
								String Message = eX.Message;
								if (eX.InnerException != null)
									Message = Message + "\n" + eX.InnerException.Message;
								DataUtils.LastException = "Could not read " + FilePath + "\n\n" + Message;
								System.Diagnostics.Debug.Write(DataUtils.LastException);
								Error.Log(DataUtils.LastException, eX);
							}
						return ReturnData;
					}

				/// <summary>
				/// Attempts to load the language data file from the common path
				/// </summary>
				private static DockLanguageDictionary Default_LoadLanguage()
					{
						DockLanguageDictionary ReturnData = null;
						// File location
						String FilePath = Path.Combine(DataUtils.COMMON_DATA, "Default.lang.xml");
						try
							{
								DataUtils.LastException = "";
								if (File.Exists(FilePath))
									{
										ReturnData = (DockLanguageDictionary)ObjectSerializer.Deserialize(typeof(DockLanguageDictionary), FilePath);
									}
								else
									{
										DataUtils.LastException = "File not found " + FilePath;
										System.Diagnostics.Debug.Write(DataUtils.LastException);
										Error.Log(DataUtils.LastException);
									}
							}
						catch (Exception eX)
							{
								String Message = eX.Message;
								if (eX.InnerException != null)
									Message = Message + "\n" + eX.InnerException.Message;
								DataUtils.LastException = "Could not read " + FilePath + "\n\n" + Message;
								System.Diagnostics.Debug.Write(DataUtils.LastException);
								Error.Log(DataUtils.LastException, eX);
							}
						return ReturnData;
					}

				/// <summary>
				/// Attempts to load the settings script data file from the common path
				/// </summary>
				private static SettingsScript Default_LoadSettingsScript()
					{
						SettingsScript ReturnData = null;
						// File location
						String FilePath = Path.Combine(DataUtils.COMMON_DATA, "BaseSettings.xml");
						try
							{
								DataUtils.LastException = "";
								if (File.Exists(FilePath))
									{
										ReturnData = (SettingsScript)ObjectSerializer.Deserialize(typeof(SettingsScript), FilePath);
									}
								else
									{
										DataUtils.LastException = "File not found " + FilePath;
										System.Diagnostics.Debug.Write(DataUtils.LastException);
										Error.Log(DataUtils.LastException);
									}
							}
						catch (Exception eX)
							{
								String Message = eX.Message;
								if (eX.InnerException != null)
									Message = Message + "\n" + eX.InnerException.Message;
								DataUtils.LastException = "Could not read " + FilePath + "\n\n" + Message;
								System.Diagnostics.Debug.Write(DataUtils.LastException);
								Error.Log(DataUtils.LastException, eX);
							}
						return ReturnData;
					}

				/// <summary>
				/// Load a shortcut list from a valid file
				/// </summary>
				public static DockShortcutList Misc_LoadShortcutListFromFile(String XMLPath)
					{
						DockShortcutList ReturnData = null;
						try
							{
								DataUtils.LastException = "";
								if (File.Exists(XMLPath))
									{
										ReturnData = (DockShortcutList)ObjectSerializer.Deserialize(typeof(DockShortcutList), XMLPath);
									}
								else
									{
										DataUtils.LastException = "File not found " + XMLPath;
										System.Diagnostics.Debug.Write(DataUtils.LastException);
										Error.Log(DataUtils.LastException);
									}
							}
						catch (Exception eX)
							{
								String Message = eX.Message;
								if (eX.InnerException != null)
									Message = Message + "\n" + eX.InnerException.Message;
								DataUtils.LastException = "Could not read " + XMLPath + "\n\n" + Message;
								System.Diagnostics.Debug.Write(DataUtils.LastException);
								Error.Log(DataUtils.LastException, eX);
							}
						return ReturnData;
					}

				/// <summary>
				/// Load a shortcut from a valid file
				/// </summary>
				public static DockShortcutData Misc_LoadShortcutFromFile(String XMLPath)
					{
						DockShortcutData ReturnData = null;
						try
							{
								DataUtils.LastException = "";
								if (File.Exists(XMLPath))
									{
										ReturnData = (DockShortcutData)ObjectSerializer.Deserialize(typeof(DockShortcutData), XMLPath);
									}
								else
									{
										DataUtils.LastException = "File not found " + XMLPath;
										System.Diagnostics.Debug.Write(DataUtils.LastException);
										Error.Log(DataUtils.LastException);
									}
							}
						catch (Exception eX)
							{
								String Message = eX.Message;
								if (eX.InnerException != null)
									Message = Message + "\n" + eX.InnerException.Message;
								DataUtils.LastException = "Could not read " + XMLPath + "\n\n" + Message;
								System.Diagnostics.Debug.Write(DataUtils.LastException);
								Error.Log(DataUtils.LastException, eX);
							}
						return ReturnData;
					}

				/// <summary>
				/// Imports a new shortcut list into the active dock contents, loading them if they have not already been loaded, saving the contents afterwards.
				/// </summary>
				public static Boolean Misc_ImportShortcutsToExistingDockData(DockShortcutList Data)
					{
						if (Data == null)
							{
				return false;
							}
						if (DataUtils.DockData == null)
							{
								// If nothing is loaded yet, this may load the installed defaults.
								// The import is then saved straight away, which makes that default
								// layout the user's saved layout.
								LoadDockContents();
							}
						if (DataUtils.DockData == null)
							{
								return false;
							}
						Default_InsertItems(Data);
						// The save result is not checked, so true means the shortcuts were
						// inserted in memory. Whether they reached disk shows only in
						// LastException.
						SaveDockContents();
						return true;
					}

				/// <summary>
				/// Save a shortcut to a XML file
				/// </summary>
				public static Boolean Misc_SaveShortcutToFile(String XMLPath, DockShortcutData Data)
					{
						Boolean ReturnValue = false;
						try
							{
								DataUtils.LastException = "";
								// Only LastException and the return value report failure. The file
								// at XMLPath may be partly written if serialization throws.
								ObjectSerializer.Serialize(Data, XMLPath);
								ReturnValue = true;
							}
						catch (Exception eX)
							{
								String Message = eX.Message;
								if (eX.InnerException != null)
									Message = Message + "\n" + eX.InnerException.Message;
								DataUtils.LastException = "Could not write " + XMLPath + "\n\n" + Message;
								System.Diagnostics.Debug.Write(DataUtils.LastException);
								Error.Log(DataUtils.LastException, eX);
							}
						return ReturnValue;
					}
			}
	}
