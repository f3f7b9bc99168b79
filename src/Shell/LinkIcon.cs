/*
 * Describes an icon by a path, an icon index and optional shell item ID bytes, and lazily turns
 * them into a Bitmap. Path, Index and PidlData are the XML-serialized state, while Bitmap,
 * PathResolved and Pidl are computed from them. Bitmap tries a direct PNG load, extraction from
 * icon-bearing files, the shell via the PIDL, then the same steps for an attached LinkTarget.
 * Results are kept in separate large and small slots chosen by LoadLargeBitmap, and loads are
 * serialized by a per-instance lock.
 */
using System;
using System.IO;
using System.Drawing;
using System.Xml.Serialization;

namespace MyDock.Shell
{
	[Serializable()]
	public class LinkIcon
	{
		//Constructor:
		public LinkIcon() { }

		//Properies:
		public string Path { get { return _Path.Trim(" \"".ToCharArray()); } set { _Path = value.Trim(" \"".ToCharArray()); } }
		public int Index { get { return _Index; } set { _Index = value; } }
		/// <summary>
		/// Empty arrays are stored as null so the Pidl built from them has no data.
		/// </summary>
		public byte[] PidlData { get { return _PidlData; } set { if (value == null || value.Length == 0) value = null; _PidlData = value; } }
		[XmlIgnore]
		public Bitmap Bitmap {
			get {
				//Bitmap Loading:
				//When already loaded, return last used bitmap instantly.
				lock (ImageLoadLock)
				{
					if (AllowCacheBitmap)
					{
						// With caching on, a size that was already tried returns its result, even
						// null, without reloading, once any load under way has finished.
						if (_BitmapLoadTried) return _Bitmap;
						// Marked before loading, so a failed load is not retried for this size.
						_BitmapLoadTried = true;
					}
					//Load:
					try
					{
						//If we already have a bitmap, dispose it first.
						if (AllowCacheBitmap) { if (_Bitmap != null) _Bitmap.Dispose(); }
						_Bitmap = null;
						
						// Sets the size the shell helpers produce before any of them run.
						ShellUtils.SetImageSizeMode(LoadLargeBitmap);

						//We load PNG's natively:
						string PathResolvedTemp = PathResolved.ToLower();
						// Only the PNG branch checks that the file exists; the lowercased copy is
						// used just for the extension test.
						if (PathResolvedTemp.EndsWith(".png") && File.Exists(PathResolved))
						{
							_Bitmap = new Bitmap(PathResolved);
						}
						//We load ICO's natively:
						else if (PathResolvedTemp.EndsWith(".ico") || PathResolvedTemp.EndsWith(".exe") || PathResolvedTemp.EndsWith(".dll") || PathResolvedTemp.EndsWith(".icl"))
						{
							_Bitmap = ShellUtils.LoadIconFromFile(PathResolved, Index);
						}


						//Try getting the shell icon:
						if (_Bitmap == null)
						{
							using (Pidl P = Pidl)
							{
								// When the serialized PIDL contains this fixed marker, the
								// instance switches to large mode for good: ForceLargeBitmapAlways
								// makes _Bitmap and _BitmapLoadTried use the large slots
								// regardless of LoadLargeBitmap, and the large slot is marked
								// tried.
								if (P != null && P.Valid && P.PidlDataSerialized.Contains("FAAfgN+PIu2onnBIg7GWsCz+DVIgAAAAR0ZTS"))
								{
									ForceLargeBitmapAlways = true;
									ShellUtils.SetImageSizeMode(true);
									_BitmapLoadTried = true;
								}
								
								// P is never null because the Pidl getter always constructs one;
								// without data its pointer is IntPtr.Zero. The using frees its
								// unmanaged copy after the call.
								_Bitmap = ShellUtils.LoadIconOfFile(PathResolved, P.PidlPtr);
							}
						}
						//Try getting the link target's icon:
						if (_Bitmap == null)
						{
							// Runs only when a LinkTarget has been attached, and always uses icon
							// index 0 for its file.
							if (_LinkTargetForBitmapFetchingReference != null)
							{
								string PathResolvedTemp2 = _LinkTargetForBitmapFetchingReference.PathResolved.ToLower();
								if (PathResolvedTemp2.EndsWith(".png"))
								{
									_Bitmap = new Bitmap(_LinkTargetForBitmapFetchingReference.PathResolved);
								}
								else if (PathResolvedTemp2.EndsWith(".ico") || PathResolvedTemp2.EndsWith(".exe") || PathResolvedTemp2.EndsWith(".dll") || PathResolvedTemp2.EndsWith(".icl"))
								{
									_Bitmap = ShellUtils.LoadIconFromFile(_LinkTargetForBitmapFetchingReference.PathResolved, 0);
								}

								if (_Bitmap == null)
								{
									using (Pidl P = _LinkTargetForBitmapFetchingReference.Pidl)
									{
										_Bitmap = ShellUtils.LoadIconOfFile(_LinkTargetForBitmapFetchingReference.PathResolved, P.PidlPtr);
									}
								}
							}
						}
						//Sanity check:
						if (_Bitmap != null && (_Bitmap.Width == 0 || _Bitmap.Height == 0)) _Bitmap = null;
					}
					catch (Exception)
					{
					}
				}
				// Returns whichever slot matches the current size mode, which is null when every
				// attempt failed or threw.
				return _Bitmap;
			}
		}
		/// <summary>
		/// Routes to the large or small backing fields; with both LoadLargeBitmap and
		/// ForceLargeBitmapAlways false, these read and write _BitmapSmall and
		/// _BitmapLoadTriedSmall.
		/// </summary>
		private bool _BitmapLoadTried { get { if (LoadLargeBitmap || ForceLargeBitmapAlways) return _BitmapLoadTriedLarge; else return _BitmapLoadTriedSmall; } set { if (LoadLargeBitmap || ForceLargeBitmapAlways) _BitmapLoadTriedLarge = value; else _BitmapLoadTriedSmall = value; } }
		private Bitmap _Bitmap { get { if (LoadLargeBitmap || ForceLargeBitmapAlways) return _BitmapLarge; else return _BitmapSmall; } set { if (LoadLargeBitmap || ForceLargeBitmapAlways) _BitmapLarge = value; else _BitmapSmall = value; } }		
		[XmlIgnore]
		public bool LoadLargeBitmap { get { return _LoadLargeBitmap; } set { if (_LoadLargeBitmap == value) return; _LoadLargeBitmap = value; } } //Not thread-safe.
		
		[XmlIgnore]
		public string PathResolved
		{
			get
			{
				// Resolves again only when _Path has changed; both start empty, so an empty path
				// returns string.Empty without calling ResolvePath.
				if (_UnresolvedPathAtLastResolve != _Path)
				{
					_PathResolved = LinkUtils.ResolvePath(_Path);
					_UnresolvedPathAtLastResolve = _Path;
				}
				return _PathResolved;
			}
		}
		/// <summary>
		/// Each read builds a new Pidl holding its own unmanaged copy, which the caller must
		/// dispose; the setter skips the empty-to-null rule of PidlData.
		/// </summary>
		[XmlIgnore]
		public Pidl Pidl { get { return new Pidl(_PidlData); } set { _PidlData = value.PidlData; } }
		
		//Variables:
		string _Path = string.Empty;
		int _Index = 0;
		byte[] _PidlData = null;
		[XmlIgnore]
		public LinkTarget _LinkTargetForBitmapFetchingReference = null;
		bool ForceLargeBitmapAlways = false;
		Bitmap _BitmapLarge = null;
		Bitmap _BitmapSmall = null;
		bool _BitmapLoadTriedLarge = false;
		bool _BitmapLoadTriedSmall = false;
		Object ImageLoadLock = new Object();
		bool _LoadLargeBitmap = false;

		/// <summary>
		/// When false, every Bitmap read reloads instead of returning the cached result.
		/// </summary>
		[XmlIgnore]
		public bool AllowCacheBitmap = true;

		string _PathResolved = string.Empty;
		string _UnresolvedPathAtLastResolve = string.Empty;
	}
}
