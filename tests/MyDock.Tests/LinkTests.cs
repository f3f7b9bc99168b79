/*
 * Checks reading, running, naming and drawing links. Test-built .lnk, .url, plain-file and ID-list
 * targets are loaded, and a shell script is run with quoted arguments. Paths are resolved and
 * generalized, and icons are drawn from PNG, ICO, placeholder and target files. Each test instance
 * works in its own temp folder, and the .lnk and .ico builders write the binary layouts byte by
 * byte, so no real shortcut or icon file is needed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MyDock.Shell;
using Xunit;

namespace MyDock.Tests
{
	public class LinkTests : IDisposable
	{
		/// <summary>
		/// xUnit makes one instance per test, so every test gets a fresh folder, created in the
		/// constructor and deleted recursively in Dispose.
		/// </summary>
		string Folder = Path.Combine(Path.GetTempPath(), "mydock-links-" + Guid.NewGuid().ToString("N"));

		public LinkTests()
		{
			Directory.CreateDirectory(Folder);
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}

		string MakeFile(string Name, string Text)
		{
			string FilePath = Path.Combine(Folder, Name);
			File.WriteAllText(FilePath, Text);
			return FilePath;
		}

		/// <summary>
		/// Writes the character count, not the byte count, followed by the UTF-16 bytes; for
		/// example, abc gives 3 followed by six bytes.
		/// </summary>
		static void WriteUnicodeString(BinaryWriter Writer, string Text)
		{
			Writer.Write((ushort)Text.Length);
			Writer.Write(Encoding.Unicode.GetBytes(Text));
		}

		/// <summary>
		/// A shell link by the Shell Link Binary File Format: header, LinkTargetIDList, LinkInfo
		/// with a local base path and common path suffix, and Unicode string data.
		/// </summary>
		string MakeLnk(string BasePath, string Suffix, string Arguments, string WorkingPath, string IconPath, int IconIndex)
		{
			MemoryStream Stream = new MemoryStream();
			BinaryWriter Writer = new BinaryWriter(Stream);
			Writer.Write(0x4C);
			Writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
			Writer.Write(0x1 | 0x2 | 0x10 | 0x20 | 0x40 | 0x80);
			Writer.Write(new byte[32]);
			Writer.Write(IconIndex);
			Writer.Write(1);
			Writer.Write(new byte[12]);
			// The ID list's byte count comes before its eight bytes.
			Writer.Write((ushort)8);
			Writer.Write(new byte[] { 6, 0, 0xAB, 0xCD, 0xEF, 0x01, 0, 0 });
			byte[] Base = Encoding.ASCII.GetBytes(BasePath + "\0");
			byte[] SuffixBytes = Encoding.ASCII.GetBytes(Suffix + "\0");
			int VolumeIdSize = 17;
			// The LinkInfo size is the 0x1C (28) byte header plus the volume ID and both
			// NUL-terminated strings; for example, a 10-byte base and a 9-byte suffix give 28 + 17
			// + 10 + 9 = 64. The offsets below follow the same sum: the base path starts after the
			// volume ID, and the suffix starts after the base.
			Writer.Write(0x1C + VolumeIdSize + Base.Length + SuffixBytes.Length);
			Writer.Write(0x1C);
			Writer.Write(1);
			Writer.Write(0x1C);
			Writer.Write(0x1C + VolumeIdSize);
			Writer.Write(0);
			Writer.Write(0x1C + VolumeIdSize + Base.Length);
			// These four ints and one zero byte make up exactly the 17 bytes that VolumeIdSize
			// states.
			Writer.Write(VolumeIdSize);
			Writer.Write(3);
			Writer.Write(0);
			Writer.Write(0x10);
			Writer.Write((byte)0);
			Writer.Write(Base);
			Writer.Write(SuffixBytes);
			// The string data is written in this order: working path, arguments, icon path.
			WriteUnicodeString(Writer, WorkingPath);
			WriteUnicodeString(Writer, Arguments);
			WriteUnicodeString(Writer, IconPath);
			Writer.Flush();
			string LnkPath = Path.Combine(Folder, "tool.lnk");
			File.WriteAllBytes(LnkPath, Stream.ToArray());
			return LnkPath;
		}

		[Fact]
		public void LoadLinkReadsLnkUrlPlainFileAndIdList()
		{
			string Target = MakeFile("tool.txt", "x");
			string IconPath = MakeFile("tool.ico", "");
			// The base path and the suffix must join into the target path.
			Link Lnk = LinkUtils.LoadLink(MakeLnk(Folder + "/", "tool.txt", "-v \"two words\"", Folder, IconPath, 3));
			Assert.Equal(Target, Lnk.Target.Path);
			Assert.Equal("-v \"two words\"", Lnk.Target.Arguments);
			Assert.Equal(Folder, Lnk.Target.WorkingPath);
			Assert.Null(Lnk.Target.PidlData);
			Assert.Equal(IconPath, Lnk.Icon.Path);
			Assert.Equal(3, Lnk.Icon.Index);

			// Only the URL in the InternetShortcut section counts, and web links take the
			// weblink.html icon from the data folder.
			Link Url = LinkUtils.LoadLink(MakeFile("site.url", "[Other]\r\nURL=wrong\r\n[InternetShortcut]\r\nURL=https://example.org/page\r\n"));
			Assert.Equal("https://example.org/page", Url.Target.Path);
			Assert.Equal(Path.Combine(Utils.CurrentFolder, "data\\weblink.html"), Url.Icon.Path);

			Assert.Equal(Target, LinkUtils.LoadLink(Target).Target.Path);

			// PidlData must come back as all eleven bytes, the two final zero bytes included, and
			// MatchString must end with their hex digits; the returned array outlives FreeHGlobal.
			byte[] IdList = { 4, 0, 0x12, 0x34, 5, 0, 1, 2, 3, 0, 0 };
			IntPtr Pointer = Marshal.AllocHGlobal(IdList.Length);
			Marshal.Copy(IdList, 0, Pointer, IdList.Length);
			Link FromIdList = LinkUtils.LoadLink(Pointer);
			Marshal.FreeHGlobal(Pointer);
			Assert.Equal(IdList, FromIdList.Target.PidlData);
			Assert.EndsWith("040012340500010203" + "0000", FromIdList.Target.MatchString);
			Assert.True(LinkUtils.DoesLinkExist(FromIdList.Target));
		}

		[Fact]
		public void ExecuteLinkRunsTheTargetWithItsArguments()
		{
			string Script = MakeFile("run.sh", "#!/bin/sh\necho \"$1|$2\" > \"$(dirname \"$0\")/out.txt\"\n");
			Process.Start("chmod", "+x \"" + Script + "\"").WaitForExit();
			Link Link = new Link();
			Link.Target.Path = Script;
			// The single quotes keep second arg together as one argument, so the script writes
			// first|second arg.
			Link.Target.Arguments = "first 'second arg'";
			Assert.True(LinkUtils.ExecuteLink(Link));
			string Output = Path.Combine(Folder, "out.txt");
			// The script runs separately from the test, so its output is polled for up to 100 × 50
			// ms, which is five seconds, until a full line has been written.
			for (int Tries = 0; Tries < 100 && !(File.Exists(Output) && File.ReadAllText(Output).EndsWith("\n")); Tries++)
				Thread.Sleep(50);
			Assert.Equal("first|second arg\n", File.ReadAllText(Output));

			Link.Target.Path = Path.Combine(Folder, "missing.sh");
			Assert.False(LinkUtils.ExecuteLink(Link));
		}

		[Fact]
		public void GetLinkTitleGivesTheNameLessItsExtension()
		{
			Link Link = new Link();
			Link.Target.Path = MakeFile("My Tool.v2.sh", "");
			// Only the last extension is dropped, and a missing file gives an empty title.
			Assert.Equal("My Tool.v2", LinkUtils.GetLinkTitle(Link));
			Link.Target.Path = Path.Combine(Folder, "gone.sh");
			Assert.Equal("", LinkUtils.GetLinkTitle(Link));
		}

		[Fact]
		public void ResolveAndGenericizePaths()
		{
			string Tool = MakeFile("mydock-tool-" + Guid.NewGuid().ToString("N"), "");
			Environment.SetEnvironmentVariable("MYDOCK_TEST_FOLDER", Folder);
			Assert.Equal(Tool, LinkUtils.ResolvePath("%MYDOCK_TEST_FOLDER%/" + Path.GetFileName(Tool)));
			// The lower-case %dockdir% is replaced with Utils.CurrentFolder.
			Assert.Equal(Utils.CurrentFolder + "/none.png", LinkUtils.ResolvePath("%dockdir%/none.png"));
			string OldPath = Environment.GetEnvironmentVariable("PATH");
			// A bare file name is searched along PATH, skipping the missing first entry; PATH is
			// restored in finally so later tests see the old value.
			Environment.SetEnvironmentVariable("PATH", "/nonexistent:" + Folder + ":" + OldPath);
			try
			{
				Assert.Equal(Tool, LinkUtils.ResolvePath(Path.GetFileName(Tool)));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", OldPath);
			}
			// The program folder prefix becomes %DOCKDIR%, the reverse of what ResolvePath does.
			Assert.Equal("%DOCKDIR%/Icons/a.png", LinkUtils.GenericizePath(Utils.CurrentFolder + "/Icons/a.png"));
			// ReplaceI ignores case, so both %x% and %X% become 1.
			Assert.Equal("A1b1c", LinkUtils.ReplaceI("A%x%b%X%c", "%x%", "1"));
		}

		/// <summary>
		/// An .ico of uncompressed 32-bit images, each given by its size and its top and bottom
		/// halves' colours, stored bottom-up as icons store them.
		/// </summary>
		string MakeIco(params object[] Images)
		{
			MemoryStream Stream = new MemoryStream();
			BinaryWriter Writer = new BinaryWriter(Stream);
			// Images are given as triples of size, top colour and bottom colour, so Count is a
			// third of the arguments.
			int Count = Images.Length / 3;
			Writer.Write((ushort)0);
			Writer.Write((ushort)1);
			Writer.Write((ushort)Count);
			// The first image starts after the 6-byte header and one 16-byte directory entry per
			// image. Each length is the 40-byte header plus 4 bytes a pixel and a 1-bit mask, so a
			// 16-pixel image takes 40 + 1024 + 32 = 1096 bytes.
			int Offset = 6 + 16 * Count;
			for (int i = 0; i < Count; i++)
			{
				int Size = (int)Images[3 * i];
				int Length = 40 + Size * Size * 4 + Size * Size / 8;
				Writer.Write(new byte[] { (byte)Size, (byte)Size, 0, 0, 1, 0, 32, 0 });
				Writer.Write(Length);
				Writer.Write(Offset);
				Offset += Length;
			}
			for (int i = 0; i < Count; i++)
			{
				int Size = (int)Images[3 * i];
				Writer.Write(40);
				Writer.Write(Size);
				// The height is doubled because it counts the AND mask as well as the colour rows.
				Writer.Write(Size * 2);
				Writer.Write((ushort)1);
				Writer.Write((ushort)32);
				Writer.Write(new byte[24]);
				// Rows are written from the last to the first, and rows below Size/2 take the top
				// colour, so the bottom colour is written first.
				for (int Row = Size - 1; Row >= 0; Row--)
					for (int Column = 0; Column < Size; Column++)
						Writer.Write(((Color)Images[3 * i + (Row < Size / 2 ? 1 : 2)]).ToArgb());
				Writer.Write(new byte[Size * Size / 8]);
			}
			Writer.Flush();
			string IcoPath = Path.Combine(Folder, "icon.ico");
			File.WriteAllBytes(IcoPath, Stream.ToArray());
			return IcoPath;
		}

		[Fact]
		public void LinkIconDrawsPngIcoPlaceholderAndTargetIcons()
		{
			string Png = Path.Combine(Folder, "image.png");
			using (Bitmap Image = new Bitmap(3, 2))
			{
				Image.SetPixel(2, 1, Color.FromArgb(255, 10, 200, 30));
				Image.Save(Png, ImageFormat.Png);
			}
			LinkIcon Icon = new LinkIcon();
			Icon.Path = Png;
			Assert.Equal(Color.FromArgb(255, 10, 200, 30).ToArgb(), Icon.Bitmap.GetPixel(2, 1).ToArgb());

			Icon = new LinkIcon();
			// Without LoadLargeBitmap the 16-pixel image is chosen, and with it the 32-pixel one;
			// the corner pixels show that the rows end up the right way up.
			Icon.Path = MakeIco(32, Color.Blue, Color.Yellow, 16, Color.Red, Color.Lime);
			Assert.Equal(16, Icon.Bitmap.Width);
			Assert.Equal(Color.Red.ToArgb(), Icon.Bitmap.GetPixel(0, 0).ToArgb());
			Assert.Equal(Color.Lime.ToArgb(), Icon.Bitmap.GetPixel(15, 15).ToArgb());
			Icon.LoadLargeBitmap = true;
			Assert.Equal(32, Icon.Bitmap.Width);
			Assert.Equal(Color.Yellow.ToArgb(), Icon.Bitmap.GetPixel(31, 31).ToArgb());

			Icon = new LinkIcon();
			Icon.Path = MakeFile("notes.txt", "");
			// A file that is not an image gives a 16-pixel grey placeholder.
			Assert.Equal(16, Icon.Bitmap.Height);
			Assert.Equal(Color.FromArgb(255, 128, 128, 128).ToArgb(), Icon.Bitmap.GetPixel(8, 8).ToArgb());

			Icon = new LinkIcon();
			Icon.Path = Path.Combine(Folder, "missing.exe");
			// When Path names no existing file, the bitmap comes from this reference target, here
			// the PNG that is 3 pixels wide.
			Icon._LinkTargetForBitmapFetchingReference = new LinkTarget();
			Icon._LinkTargetForBitmapFetchingReference.Path = Png;
			Assert.Equal(3, Icon.Bitmap.Width);
		}
	}
}
