/*
 * Static helpers for the dock: the executable's folder, checks for operating system version and
 * process bitness, the default user profile folder through userenv.dll, and a nested SettingsHelp
 * class that reads and writes registry values under HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE. Each
 * typed Save and Load wrapper funnels into one Save or Load method that opens the sub key through
 * GetKey, so the rules for trimming paths and creating keys live in one place. Booleans are stored
 * as the strings "1" and "0", and int arrays as their raw bytes, four per element.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Text;
using System.Runtime.InteropServices;

namespace MyDock
{

	public static class Utils
	{
		#region Win32 Imports
		/// <summary>
		/// The GetDefaultUserProfileDirectory function retrieves the path of the default user profile.
		/// </summary>
		/// <param name="lpProfileDir">
		/// [out] Pointer to a null-terminated string that specifies 
		/// the path of the root of the user profile directory. 
		/// If an error occurs, or none exists, this parameter is set to NULL.
		/// </param>
		/// <param name="lpcchSize">
		/// [in/out] Pointer to a variable that specifies 
		/// the maximum number of characters allowed, including the NULL terminator, 
		/// when setting the value of lpProfileDir. 
		/// If the buffer specified by lpProfileDir is not large enough, 
		/// this function fails and GetLastError returns ERROR_INSUFFICIENT_BUFFER.
		/// If lpProfileDir is set to NULL, or if an error occurs, lpcchSize is set 
		/// to the size of the buffer required.
		/// </param>
		/// <returns>
		/// TRUE if successful. FALSE if an error occurs and GetLastError 
		/// can be used to retrieve more information about the error.
		/// </returns>
		[DllImport("userenv.dll", CharSet = CharSet.Auto)]
		static extern int GetDefaultUserProfileDirectory(StringBuilder lpProfileDir, ref int lpcchSize);
		#endregion
		#region Get Information
		/// <summary>
		/// Gets the folder that the dll or exe is in.
		/// </summary>
		public static string CurrentFolder
		{
			// Uses Application.ExecutablePath, so it gives the host executable's folder even when
			// called from a library.
			get { return new FileInfo(Application.ExecutablePath).Directory.FullName; }
		}
		#endregion
		
		#region OS Version Checking
		static OperatingSystem osInfo = Environment.OSVersion;
		public static bool IsVistaOrBetter()
		{
			// True on NT with major version 6 or above.
			return !(osInfo.Platform != PlatformID.Win32NT || osInfo.Version.Major < 6);
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so the last two terms read as "major is 6 and minor
		/// below 1". Version 6.0 gives false, while 6.1 and 10.0 give true.
		/// </summary>
		public static bool IsWin7()
		{
			// True only on NT with a version of 6.1 or higher.
			return !(osInfo.Platform != PlatformID.Win32NT
			                           || osInfo.Version.Major < 6
			                           || osInfo.Version.Major == 6
			                           && osInfo.Version.Minor < 1);
		}

		public static bool Is64BitMode()
		{
			// IntPtr is 8 bytes in a 64-bit process and 4 in a 32-bit one, so this reports the
			// process mode, not the operating system's.
			return (8 == Marshal.SizeOf(typeof(IntPtr)));
		}
		#endregion
		#region Force Stack Trace
		public static string Nothing(string Blank)
		{
			return Blank;
		}
		#endregion
		#region User Profile Directory
		public static string DefaultUserProfileDirectory
		{
			get
			{
				String sReturn = "";

				try
				{
					int iSize = 0;
					// The first call passes no buffer and size zero only to learn the needed
					// length, which the API writes into iSize, terminator included.
					GetDefaultUserProfileDirectory(null, ref iSize);

					// No size reported means the query failed; the empty string is how this
					// property signals failure.
					if (0 >= iSize)
						return "";

					StringBuilder sbPath = new StringBuilder(iSize);
					// The second call fills the buffer of the reported size; a zero return means
					// failure.
					if (0 == GetDefaultUserProfileDirectory(sbPath, ref iSize))
						return "";

					string sDefPath = sbPath.ToString();

					// A missing folder is created, and if it still does not exist afterwards the
					// property gives an empty string.
					if (!Directory.Exists(sDefPath))
					{
						Directory.CreateDirectory(sDefPath);
						if (!Directory.Exists(sDefPath))
							return "";
					}

					sReturn = sDefPath;
				}
				catch (Exception)
				{
				}

				// Any exception from the native calls or from creating the folder leaves the
				// result empty.
				return sReturn;
			}
		}
		#endregion
		public static class SettingsHelp
		{
			/// <summary>
			/// Trims the sub key and drops one trailing backslash, so " Software\App\ " becomes
			/// Software\App. A blank sub key gives null, and each caller treats null as nothing to
			/// do or as "use the default". With CreateIfMissing the key is created or opened with
			/// read-write or read-only subtree checks. Otherwise it is only opened, and it is null
			/// when absent.
			/// </summary>
			private static Microsoft.Win32.RegistryKey GetKey(Microsoft.Win32.RegistryKey BaseKey, string SubKey, bool CreateIfMissing, bool WriteAccessNeeded)
			{
				SubKey = SubKey.Trim();
				if (0 == SubKey.Length)
					return (null);
				if (SubKey.EndsWith(@"\"))
					SubKey = SubKey.Substring(0, SubKey.Length - 1); // Trim off the trailing '\'
				if (CreateIfMissing)
					return (BaseKey.CreateSubKey(SubKey, WriteAccessNeeded ? Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree : Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree));
				return (BaseKey.OpenSubKey(SubKey, WriteAccessNeeded ? Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree : Microsoft.Win32.RegistryKeyPermissionCheck.Default));
			}

			private static void DeleteValue(string SubKey, string ValueName, Microsoft.Win32.RegistryKey BaseKey)
			{
				using (Microsoft.Win32.RegistryKey k = GetKey(BaseKey, SubKey, false, true))
				{
					if (null == k)
						return;
					// Passing false makes a missing value a no-op rather than an error.
					k.DeleteValue(ValueName, false);
				}
			}

			public static void DeleteValueCU(string SubKey, string ValueName)
			{ DeleteValue(SubKey, ValueName, Microsoft.Win32.Registry.CurrentUser); }

			public static void DeleteValueLM(string SubKey, string ValueName)
			{ DeleteValue(SubKey, ValueName, Microsoft.Win32.Registry.LocalMachine); }


			/// <summary>
			/// Takes KeyName before SubKey, the reverse of the CU and LM wrappers, which swap their
			/// arguments when calling this.
			/// </summary>
			public static void DeleteKey(string KeyName, string SubKey, Microsoft.Win32.RegistryKey BaseKey)
			{
				if (0 == KeyName.Length)
					return;
				using (Microsoft.Win32.RegistryKey k = GetKey(BaseKey, SubKey, false, true))
				{
					if (null == k)
						return;
					// Removes KeyName and everything beneath it from the opened SubKey.
					k.DeleteSubKeyTree(KeyName);
				}
			}

			public static void DeleteKeyCU(string SubKey, string KeyName)
			{ DeleteKey(KeyName, SubKey, Microsoft.Win32.Registry.CurrentUser); }

			public static void DeleteKeyLM(string SubKey, string KeyName)
			{ DeleteKey(KeyName, SubKey, Microsoft.Win32.Registry.LocalMachine); }


			/// <summary>
			/// Creates the sub key if it is missing and opens it writable; a blank sub key skips
			/// the write. The finally block is empty, so exceptions still reach the caller.
			/// </summary>
			public static void Save(string SubKey, string ValueName, object Value, Microsoft.Win32.RegistryKey BaseKey)
			{
				try
				{
					using (Microsoft.Win32.RegistryKey k = GetKey(BaseKey, SubKey, true, true))
					{
						if (null == k)
							return;
						// SetValue picks the registry type from the runtime type: string becomes
						// REG_SZ, string[] REG_MULTI_SZ, byte[] REG_BINARY and int REG_DWORD.
						k.SetValue(ValueName, Value);
					}
				}
				finally
				{
				}
			}

			public static void SaveCU(string SubKey, string ValueName, string Value)
			{ Save(SubKey, ValueName, Value, Microsoft.Win32.Registry.CurrentUser); }

			public static void SaveLM(string SubKey, string ValueName, string Value)
			{ Save(SubKey, ValueName, Value, Microsoft.Win32.Registry.LocalMachine); }


			public static void SaveCU(string SubKey, string ValueName, string[] Value)
			{ Save(SubKey, ValueName, Value, Microsoft.Win32.Registry.CurrentUser); }

			public static void SaveLM(string SubKey, string ValueName, string[] Value)
			{ Save(SubKey, ValueName, Value, Microsoft.Win32.Registry.LocalMachine); }


			public static void SaveCU(string SubKey, string ValueName, byte[] Value)
			{ Save(SubKey, ValueName, Value, Microsoft.Win32.Registry.CurrentUser); }

			public static void SaveLM(string SubKey, string ValueName, byte[] Value)
			{ Save(SubKey, ValueName, Value, Microsoft.Win32.Registry.LocalMachine); }


			/// <summary>
			/// Int arrays are stored as REG_BINARY through IntArrayToByteArray.
			/// </summary>
			public static void SaveCU(string SubKey, string ValueName, int[] Value)
			{ Save(SubKey, ValueName, IntArrayToByteArray(Value), Microsoft.Win32.Registry.CurrentUser); }

			public static void SaveLM(string SubKey, string ValueName, int[] Value)
			{ Save(SubKey, ValueName, IntArrayToByteArray(Value), Microsoft.Win32.Registry.LocalMachine); }


			public static void SaveCU(string SubKey, string ValueName, int Value)
			{ Save(SubKey, ValueName, Value, Microsoft.Win32.Registry.CurrentUser); }

			public static void SaveLM(string SubKey, string ValueName, int Value)
			{ Save(SubKey, ValueName, Value, Microsoft.Win32.Registry.LocalMachine); }


			/// <summary>
			/// Booleans are stored as the strings "1" and "0", not as numbers.
			/// </summary>
			public static void SaveCU(string SubKey, string ValueName, bool Value)
			{ Save(SubKey, ValueName, Value ? "1" : "0", Microsoft.Win32.Registry.CurrentUser); }

			public static void SaveLM(string SubKey, string ValueName, bool Value)
			{ Save(SubKey, ValueName, Value ? "1" : "0", Microsoft.Win32.Registry.LocalMachine); }


			/// <summary>
			/// Opens read-only without creating anything; a missing key or value gives
			/// DefaultValue. The typed wrappers cast the result, so a value stored as a different
			/// type than the one requested throws InvalidCastException.
			/// </summary>
			public static object Load(string SubKey, string ValueName, object DefaultValue, Microsoft.Win32.RegistryKey BaseKey)
			{
				using (Microsoft.Win32.RegistryKey k = GetKey(BaseKey, SubKey, false, false))
				{
					if (null == k)
						return (DefaultValue);
					object o = k.GetValue(ValueName, DefaultValue);
					if (null == o)
						return (DefaultValue);
					return (o);
				}
			}

			public static string LoadCU(string SubKey, string ValueName, string DefaultValue)
			{ return ((string)(Load(SubKey, ValueName, DefaultValue, Microsoft.Win32.Registry.CurrentUser))); }

			public static string LoadLM(string SubKey, string ValueName, string DefaultValue)
			{ return ((string)(Load(SubKey, ValueName, DefaultValue, Microsoft.Win32.Registry.LocalMachine))); }


			public static string[] LoadCU(string SubKey, string ValueName, string[] DefaultValue)
			{ return ((string[])(Load(SubKey, ValueName, DefaultValue, Microsoft.Win32.Registry.CurrentUser))); }

			public static string[] LoadLM(string SubKey, string ValueName, string[] DefaultValue)
			{ return ((string[])(Load(SubKey, ValueName, DefaultValue, Microsoft.Win32.Registry.LocalMachine))); }


			public static byte[] LoadCU(string SubKey, string ValueName, byte[] DefaultValue)
			{ return ((byte[])(Load(SubKey, ValueName, DefaultValue, Microsoft.Win32.Registry.CurrentUser))); }

			public static byte[] LoadLM(string SubKey, string ValueName, byte[] DefaultValue)
			{ return ((byte[])(Load(SubKey, ValueName, DefaultValue, Microsoft.Win32.Registry.LocalMachine))); }


			/// <summary>
			/// The default is converted to bytes first, so the stored value and the default both
			/// arrive as bytes and are turned back into ints in one place.
			/// </summary>
			public static int[] LoadCU(string SubKey, string ValueName, int[] DefaultValue)
			{ return (ByteArrayToIntArray((byte[])(Load(SubKey, ValueName, IntArrayToByteArray(DefaultValue), Microsoft.Win32.Registry.CurrentUser)))); }

			public static int[] LoadLM(string SubKey, string ValueName, int[] DefaultValue)
			{ return (ByteArrayToIntArray((byte[])(Load(SubKey, ValueName, IntArrayToByteArray(DefaultValue), Microsoft.Win32.Registry.LocalMachine)))); }

			public static int LoadCU(string SubKey, string ValueName, int DefaultValue)
			{ return ((int)(Load(SubKey, ValueName, DefaultValue, Microsoft.Win32.Registry.CurrentUser))); }

			public static int LoadLM(string SubKey, string ValueName, int DefaultValue)
			{ return ((int)(Load(SubKey, ValueName, DefaultValue, Microsoft.Win32.Registry.LocalMachine))); }


			/// <summary>
			/// Only the exact string "1" reads as true; any other stored string reads as false.
			/// </summary>
			public static bool LoadCU(string SubKey, string ValueName, bool DefaultValue)
			{ return ("1" == (string)Load(SubKey, ValueName, DefaultValue ? "1" : "0", Microsoft.Win32.Registry.CurrentUser)); }

			public static bool LoadLM(string SubKey, string ValueName, bool DefaultValue)
			{ return ("1" == (string)Load(SubKey, ValueName, DefaultValue ? "1" : "0", Microsoft.Win32.Registry.LocalMachine)); }

			private static byte[] IntArrayToByteArray(int[] ArrayConvert)
			{
				// Four bytes per element in machine byte order: {1, 2} gives 8 bytes, 01 00 00 00
				// 02 00 00 00 on a little-endian machine.
				int iBytes = ArrayConvert.Length * 4;
				byte[] b = new byte[iBytes];
				Buffer.BlockCopy(ArrayConvert, 0, b, 0, iBytes);
				return (b);
			}

			private static int[] ByteArrayToIntArray(byte[] ArrayConvert)
			{
				int iBytes = ArrayConvert.Length;
				// Reverses IntArrayToByteArray, so 8 stored bytes come back as 2 ints.
				int[] b = new int[iBytes / 4];
				Buffer.BlockCopy(ArrayConvert, 0, b, 0, iBytes);
				return (b);
			}
		}
	}


}
