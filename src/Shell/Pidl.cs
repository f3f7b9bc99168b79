using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace MyDock.Shell
{
	/// <summary>
	/// Shell/API PIDLs as an encapsulated data type.
	/// </summary>
	public class Pidl : IDisposable
	{
		private byte[] _PidlData = null;
		private bool NoFreePidl = false; //Optionally provided PIDLs must not be freed later.
		private IntPtr _Pidl = IntPtr.Zero;
		private int _Size = 0;
		
		public Pidl(byte[] PidlData)
		{
			// Null or empty data leaves the instance invalid: zero pointer, null data, size zero.
			if (PidlData == null || PidlData.Length == 0) return;

			try
			{
				_Size = PidlData.Length;
				_Pidl = Marshal.AllocCoTaskMem(_Size);
				_PidlData = PidlData;
				Marshal.Copy(_PidlData, 0, _Pidl, _Size);
			}
			catch (Exception)
			{
				_Size = 0;
				_Pidl = IntPtr.Zero;
				_PidlData = null;
			}
		}
		public Pidl(IntPtr Pidl, int Size)
		{
			// The caller keeps ownership of the pointer; only a copy of its bytes is taken, and
			// NoFreePidl stops Dispose from freeing it.
			if (Size <= 0) return;
			_Size = Size;
			_Pidl = Pidl;
			_PidlData = new byte[_Size];
			NoFreePidl = true;
			// A failed copy drops the pointer too, so Valid stays false, but NoFreePidl is still
			// set.
			try { Marshal.Copy(_Pidl, _PidlData, 0, _Size); } catch (Exception) {
				_Size = 0;
				_Pidl = IntPtr.Zero;
				_PidlData = null;
			}
		}

		/// <summary>
		/// API/PIDL pointer.
		/// </summary>
		public IntPtr PidlPtr { get { return _Pidl; } }
		/// <summary>
		/// Raw PIDL data.
		/// </summary>
		public byte[] PidlData { get { return _PidlData; } }
		/// <summary>
		/// The number of bytes allocated for the PIDL. Normally, this is the PidlData array length.
		/// </summary>
		public int Size { get { return _Size; } }

		/// <summary>
		/// Whether the PIDL instance contains valid PIDL data and a pointer.
		/// </summary>
		public bool Valid { get { return _Pidl != IntPtr.Zero && _PidlData != null && _Size > 0; } }

		/// <summary>
		/// Disposes this PIDL instance.
		/// </summary>
		public void Dispose()
		{
			try
			{
				// Only memory allocated by the byte-array constructor is freed here.
				if (!NoFreePidl && _Pidl != IntPtr.Zero) Marshal.FreeCoTaskMem(_Pidl);
			}
			catch (Exception) { }
			// Cleared even for borrowed pointers so Valid turns false after disposal.
			_Pidl = IntPtr.Zero;
		}

		/// <summary>
		/// Serializes the PIDL into a string for clean storage in an XML file.
		/// </summary>
		[XmlIgnore]
		public string PidlDataSerialized
		{
			get
			{
				// An invalid PIDL gives an empty string; a serialization failure gives null.
				if (!Valid) return "";
				
				try
				{
					string Result = null;
					MemoryStream s = new MemoryStream();
					XmlSerializer ser = new XmlSerializer(typeof(byte[]));
					XmlTextWriter w = new XmlTextWriter(s, Encoding.UTF8);
					ser.Serialize(w, PidlData);
					// Strips the XML wrapper, keeping only the base64 text between the
					// base64Binary tags.
					s = (MemoryStream)w.BaseStream;
					Result = (new UTF8Encoding()).GetString(s.ToArray());
					if (Result.IndexOf("<base64Binary>") >= 0) Result = Result.Substring(Result.IndexOf("<base64Binary>") + "<base64Binary>".Length);
					if (Result.IndexOf("</base64Binary>") >= 0) Result = Result.Substring(0, Result.IndexOf("</base64Binary>"));
					return Result;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}
	}

}
