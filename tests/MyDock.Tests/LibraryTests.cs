/*
 * Checks the library's utilities: XML serialization to files and strings, the appended error log,
 * typed per-user registry values and the font helpers. The assembly attribute runs all tests one
 * at a time, because the data tests rewrite static DataPaths and DataUtils fields and the link
 * tests change PATH.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MyDock.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyDock.Tests
{
	public class LibraryTests
	{
		[Fact]
		public void SerializerWritesAndReadsFilesAndStrings()
		{
			DockShortcutData Shortcut = new DockShortcutData();
			Shortcut.Title = "Editor";
			// The newline in the tooltip must come back unchanged.
			Shortcut.ToolTipText = "Line1\nLine2";
			Shortcut.Link.Target.Path = "/usr/bin/editor";
			string FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			ObjectSerializer.Serialize(Shortcut, FilePath);
			DockShortcutData FromFile = (DockShortcutData)ObjectSerializer.Deserialize(typeof(DockShortcutData), FilePath);
			File.Delete(FilePath);
			Assert.Equal("Editor", FromFile.Title);
			Assert.Equal("Line1\nLine2", FromFile.ToolTipText);
			Assert.Equal("/usr/bin/editor", FromFile.Link.Target.Path);

			string Xml = ObjectSerializer.SeralizeToString(Shortcut);
			DockShortcutData FromString = (DockShortcutData)ObjectSerializer.DeserializeFromString(typeof(DockShortcutData), Xml);
			Assert.Equal("Editor", FromString.Title);
			// Text before the first < is skipped when deserializing from a string.
			FromString = (DockShortcutData)ObjectSerializer.DeserializeFromString(typeof(DockShortcutData), "junk" + Xml.Substring(Xml.IndexOf("<")));
			Assert.Equal("/usr/bin/editor", FromString.Link.Target.Path);

			// The file was deleted above, so this read must give null instead of throwing.
			Assert.Null(ObjectSerializer.Deserialize(typeof(DockShortcutData), FilePath));
		}

		[Fact]
		public void ErrorLogAppendsEntriesSetApart()
		{
			// Only text written after this length is checked, since the log may already hold
			// entries.
			long Start = File.Exists(Error.ErrorPath) ? File.ReadAllText(Error.ErrorPath).Length : 0;
			Exception Thrown;
			try { throw new InvalidOperationException("broken state"); }
			catch (Exception eX) { Thrown = eX; }
			Error.Log("Loading", "first message", Thrown);
			Error.Log("Saving", "second message");
			string Text = File.ReadAllText(Error.ErrorPath).Substring((int)Start);
			Assert.Contains("Context:\tLoading", Text);
			Assert.Contains("Message:\tfirst message", Text);
			Assert.Contains("Exception:\tbroken state", Text);
			Assert.Contains("Stack Trace:" + Environment.NewLine, Text);
			// The stack trace lines include this method's name.
			Assert.Contains("ErrorLogAppendsEntriesSetApart", Text);
			int Second = Text.IndexOf("Context:\tSaving");
			Assert.True(Second > Text.IndexOf("Stack Trace:"));
			// The two entries are separated by a line break, two more newlines and a line starting
			// with -- [ before the next entry.
			Assert.Contains("\r\n" + Environment.NewLine + Environment.NewLine + "-- [", Text.Substring(0, Second));
		}

		[Fact]
		public void RegistrySettingsSaveLoadAndDelete()
		{
			// A GUID in the key name keeps runs from sharing values.
			string Key = "Software\\MyDockTests" + Guid.NewGuid().ToString("N");
			Utils.SettingsHelp.SaveCU(Key, "Name", "dock");
			Utils.SettingsHelp.SaveCU(Key, "Names", new string[] { "a", "b" });
			Utils.SettingsHelp.SaveCU(Key, "Size", 48);
			// Integer arrays keep both negative and large values.
			Utils.SettingsHelp.SaveCU(Key, "Sizes", new int[] { 1, -2, 300000 });
			Utils.SettingsHelp.SaveCU(Key, "AutoHide", true);
			Assert.Equal("dock", Utils.SettingsHelp.LoadCU(Key, "Name", ""));
			Assert.Equal(new string[] { "a", "b" }, Utils.SettingsHelp.LoadCU(Key, "Names", new string[0]));
			Assert.Equal(48, Utils.SettingsHelp.LoadCU(Key, "Size", 0));
			Assert.Equal(new int[] { 1, -2, 300000 }, Utils.SettingsHelp.LoadCU(Key, "Sizes", new int[0]));
			Assert.True(Utils.SettingsHelp.LoadCU(Key, "AutoHide", false));
			// An absent value gives the default that is passed in.
			Assert.Equal(7, Utils.SettingsHelp.LoadCU(Key, "Missing", 7));

			Utils.SettingsHelp.DeleteValueCU(Key, "Name");
			Assert.Equal("gone", Utils.SettingsHelp.LoadCU(Key, "Name", "gone"));
			// DeleteKeyCU takes the parent key and the subkey name; removing the key makes every
			// value fall back to its default.
			Utils.SettingsHelp.DeleteKeyCU("Software", Key.Substring("Software\\".Length));
			Assert.Equal(0, Utils.SettingsHelp.LoadCU(Key, "Size", 0));
			Assert.False(Utils.SettingsHelp.LoadCU(Key, "AutoHide", false));
		}

		[Fact]
		public void FontsAreBuiltAndControlsKeepTheirsWithoutSegoeUI()
		{
			Font Bold = FontUtils.GetFont("DejaVu Sans", 14f, FontStyle.Bold);
			Assert.Equal(14f, Bold.Size);
			Assert.Equal(FontStyle.Bold, Bold.Style);

			using (Form Form = new Form())
			{
				Panel Panel = new Panel();
				Label Label = new Label();
				Label.Font = new Font(FontFamily.GenericSerif, 11f, FontStyle.Italic);
				Panel.Controls.Add(Label);
				Form.Controls.Add(Panel);
				Font Before = Label.Font;
				// Controls with their own font must keep the same Font object, and the form must
				// not end up with a Segoe UI family.
				FontUtils.SegoeUIIfyAllControls(Form);
				Assert.Same(Before, Label.Font);
				Assert.DoesNotContain("Segoe UI", Form.Font.FontFamily.Name);
			}
		}
	}
}
