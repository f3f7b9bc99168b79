/*
 * XML-serialisable description of a shortcut. LinkTarget holds the target path, arguments, working
 * folder and optional PIDL bytes, and Link pairs a target with an icon and a Generic flag.
 * Resolved values are computed on demand through LinkUtils and cached beside the raw input they
 * came from, so they are only recomputed when that input changes. The Target and Icon properties
 * on Link are read-only pass-throughs that give an empty string, zero or null when the target or
 * icon is missing.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Xml;

namespace MyDock.Shell
{
	#region XML Config Classes

	#region Link Target

	[System.Serializable]
	public class LinkTarget
	{
		String _Path = String.Empty;
		public String Path
		{
			// Spaces and double quotes are stripped from both ends on set and on get, so "
			// \"C:\Tools\a.exe\"" is stored as C:\Tools\a.exe.
			get { return _Path.Trim(" \"".ToCharArray()); }
			set { _Path = value.Trim(" \"".ToCharArray()); }
		}

		String _Arguments = String.Empty;
		public String Arguments
		{
			get { return _Arguments; }
			set { _Arguments = value; }
		}

		String _ArgumentsAndPathAtLastResolve = "";
		String _ArgumentsResolved = "";
		public String ArgumentsResolved
		{
			get
			{
				// The cache key is arguments followed by path, so changing either one forces a new
				// resolve.
				if (_ArgumentsAndPathAtLastResolve == (Arguments + Path))
					return _ArgumentsResolved;
				_ArgumentsAndPathAtLastResolve = Arguments + Path;

				string sArgumentsToUse = Arguments;
				// On Vista or later, if the target lies under the x86 Program Files folder but not
				// the native one, %programfiles% in the arguments is rewritten to
				// %programfiles(x86)%. Example: target C:\Program Files (x86)\App\a.exe contains
				// "c:\program files (x86)\" but not "c:\program files\", so the rewrite happens.
				if (Utils.IsVistaOrBetter() && sArgumentsToUse.ToLower().Contains("%programfiles%"))
				{
					string sPath = PathResolved;
					string sFilesX86 = System.Environment.ExpandEnvironmentVariables("%programfiles(x86)%");
					// The trailing backslash makes the Contains tests match whole folder names;
					// without it "C:\Program Files" would also match inside "C:\Program Files
					// (x86)".
					if (!sFilesX86.EndsWith("\\"))
						sFilesX86 += "\\";
					string sFiles = System.Environment.ExpandEnvironmentVariables("%programfiles%");
					if (!sFiles.EndsWith("\\"))
						sFiles += "\\";
					if (sFilesX86 != "" && sFiles != "" && sPath != "")
					{
						bool b86 = sPath.ToLower().Contains(sFilesX86.ToLower());
						bool b = sPath.ToLower().Contains(sFiles.ToLower());
						if (b86 && !b)
							sArgumentsToUse = LinkUtils.ReplaceI(sArgumentsToUse, "%programfiles%", "%programfiles(x86)%");
					}
				}

				try
				{
					// The expanded text is used only when it is non-empty; otherwise the
					// unexpanded arguments are kept.
					if (System.Environment.ExpandEnvironmentVariables(sArgumentsToUse) != "")
						sArgumentsToUse = System.Environment.ExpandEnvironmentVariables(sArgumentsToUse);
				}
				catch (Exception ex)
				{
					Debug.WriteLine("Error resolving arguments: " + ex.Message);
				}

				// Assigns the cache and returns it in one step, so the next read with the same
				// arguments and path hits the cache.
				return _ArgumentsResolved = sArgumentsToUse;
			}
		}

		String _WorkingPath = string.Empty;
		public String WorkingPath
		{
			get
			{
				// An empty working path is derived from the resolved target's folder. The early
				// returns leave the field empty, so derivation is tried again on the next read.
				if (_WorkingPath == "")
				{
					try
					{
						string sPathResolved = PathResolved;
						if (sPathResolved == "") return "";
						if (!File.Exists(sPathResolved)) return "";
						// A bare file name with no backslash gets no working folder.
						if (!_Path.Contains("\\")) return "";
						_WorkingPath = System.IO.Path.GetDirectoryName(PathResolved);
						// The derived folder is kept in _WorkingPath, and passed through
						// LinkUtils.GenericizePath only when it exists on disk.
						if (_WorkingPath != "")
							if (Directory.Exists(_WorkingPath))
								_WorkingPath = LinkUtils.GenericizePath(_WorkingPath);
					}
					catch (Exception)
					{
					}
					return (_WorkingPath);
				} else return (_WorkingPath);
			}
			set
			{
				_WorkingPath = value;
			}
		}

		byte[] _PidlData = null;
		public byte[] PidlData
		{
			get { return _PidlData; }
			set
			{
				// An empty array is stored as null, so PidlValid and MatchString treat it as no
				// PIDL.
				if (value != null && value.Length == 0)
					value = null;

				_PidlData = value;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public bool Valid
		{ get { return (PathValid || PidlValid); } }
		[System.Xml.Serialization.XmlIgnore]
		public bool PathValid { get { return (_Path != "" ? true : false); } }
		[System.Xml.Serialization.XmlIgnore]
		public bool PidlValid { get { return (_PidlData != null && _PidlData.Length > 0 ? true : false); } }

		String _PathResolved = string.Empty;
		String _UnresolvedPathAtLastResolve = string.Empty;
		[System.Xml.Serialization.XmlIgnore]
		public String PathResolved
		{
			get
			{
				// Both fields start empty, so an empty path returns empty without calling
				// ResolvePath.
				if (_UnresolvedPathAtLastResolve != _Path)
				{
					_PathResolved = LinkUtils.ResolvePath(_Path);
					_UnresolvedPathAtLastResolve = _Path;
					return (_PathResolved);
				}

				return (_PathResolved);
			}
		}

		String _WorkingPathResolved = string.Empty;
		String _UnresolvedWorkingPathAtLastResolve = string.Empty;
		[System.Xml.Serialization.XmlIgnore]
		public String WorkingPathResolved
		{
			get
			{
				// Works from the stored field rather than the WorkingPath getter, so a working
				// folder that WorkingPath derives on demand stays empty here until that getter has
				// been read.
				if (_UnresolvedWorkingPathAtLastResolve != _WorkingPath)
				{
					_WorkingPathResolved = LinkUtils.ResolvePath(_WorkingPath);
					_UnresolvedWorkingPathAtLastResolve = _WorkingPath;
					return (_WorkingPathResolved);
				}

				return (_WorkingPathResolved);
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public Pidl Pidl { get { return new Pidl(_PidlData); } set { _PidlData = value.PidlData; } }

		[System.Xml.Serialization.XmlIgnore]
		public string MatchString
		{
			get
			{
				// Resolved path followed by each PIDL byte as two hex digits, then lowercased:
				// C:\a.exe with bytes 0x1F, 0xA0 gives c:\a.exe1fa0.
				String sRet = PathResolved;
				if (_PidlData != null)
					foreach (byte b in _PidlData)
						sRet += String.Format("{0:X2}", b);
				sRet = sRet.ToLower();
				return (sRet);
			}
		}
	}
	#endregion
	#region Link

	[System.Serializable]
	public class Link
	{
		LinkTarget _Target = new LinkTarget();
		public LinkTarget Target
		{
			get { return _Target; }
			set { _Target = value; }
		}

		LinkIcon _Icon = new LinkIcon();
		public LinkIcon Icon
		{
			get { return _Icon; }
			set { _Icon = value; }
		}

		bool _Generic = false;
		public bool Generic
		{
			get { return _Generic; }
			set { _Generic = value; }
		}

		#region Props
		[System.Xml.Serialization.XmlIgnore]
		public string TargetPath
		{
			get
			{
				if (Target == null) return (""); else
					return (Target.Path);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public string TargetPathResolved
		{
			get
			{
				if (Target == null) return (""); else
					return (Target.PathResolved);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public string TargetArguments
		{
			get
			{
				if (Target == null) return (""); else
					return (Target.Arguments);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public string TargetWorkingPath
		{
			get
			{
				// Reading this can derive and store the target's working folder as a side effect
				// of WorkingPath.
				if (Target == null) return (""); else
					return (Target.WorkingPath);
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public byte[] TargetPidlData
		{
			get
			{
				if (Target == null) return (null); else
					return (Target.PidlData);
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public string IconPath
		{
			get
			{
				if (Icon == null) return (""); else
					return (Icon.Path);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public string IconPathResolved
		{
			get
			{
				if (Icon == null) return (""); else
					return (Icon.PathResolved);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public int IconIndex
		{
			get
			{
				if (Icon == null) return (0); else
					return (Icon.Index);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public byte[] IconPidlData
		{
			get
			{
				if (Icon == null) return (null); else
					return (Icon.PidlData);
			}
		}
		#endregion
	}
	#endregion

	#endregion
}
