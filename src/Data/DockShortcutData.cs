using System;
using System.Xml.Serialization;

namespace MyDock.Data
{
	[Serializable ]
	[XmlRoot( "Shortcut" )]
	public class DockShortcutData
	{
		~DockShortcutData()
		{
			
		}

		#region Properties
		[XmlAttribute( "Title" )]
		public string Title
		{
			get
			{ return _Title; }
			set
			{ _Title = value; }
		}

		[XmlAttribute( "OrderPrefix" )]
		public string OrderPrefix
		{
			get
			{ return _OrderPrefix; }
			set
			{ _OrderPrefix = value; }
		}

		[XmlAttribute( "ShortcutID" )]
		public string ShortcutID
		{
			get
			{ return _ShortcutID; }
			set
			{ _ShortcutID = value; }
		}

		[XmlAttribute( "CategoryID" )]
		public string CategoryID
		{
			get
			{ return _CategoryID.ToLower(); }
			set
			{ _CategoryID = value; }
		}

		/// <summary>
		/// Read by the Default property below, where the sign of this number picks the default
		/// kind, so any positive value loaded from XML, say 5, reads back as Default.
		/// </summary>
		[XmlAttribute( "Default" )]
		public int DefaultInt
		{
			get
			{ return _DefaultInt; }
			set
			{ _DefaultInt = value; }
		}

		/// <summary>
		/// With no XML attribute on it, XmlSerializer writes this property as a child element, as
		/// it also does for ImageOverride and Link.
		/// </summary>
		public string DefaultPairingName
		{
			get
			{ return _DefaultPairingName; }
			set
			{ _DefaultPairingName = value; }
		}

		[XmlIgnore]
		public DefaultType Default
		{
			get
			{
				// Only the sign counts: -1 or below gives DefaultOverride, 1 or above gives
				// Default, and 0 gives None.
				if (_DefaultInt < 0)
					return DefaultType.DefaultOverride;

				if (_DefaultInt > 0)
					return DefaultType.Default;

				return DefaultType.None;
			}
			set
			{
				if (value == DefaultType.DefaultOverride)
					_DefaultInt = -1;
				else
					if (value == DefaultType.Default)
						_DefaultInt = 1;
					else
						if (value == DefaultType.None)
							_DefaultInt = 0;
			}
		}

		/// <summary>
		/// In XML, each newline in the tooltip is stored as " | ", and loading turns each " | "
		/// back into a newline, so a tooltip that itself holds " | " comes back with a line break
		/// there.
		/// </summary>
		[XmlElement( "ToolTipText" )]
		public string ToolTipTextXML
		{
			get
			{ return _ToolTipText.Replace( "\n", " | " ); }
			set
			{ _ToolTipText = value.Replace( " | ", "\n" ); }
		}

		[XmlIgnore]
		public string ToolTipText
		{
			get
			{ return _ToolTipText; }
			set
			{ _ToolTipText = value; }
		}

		public string ImageOverride
		{
			get
			{ return _ImageOverride; }
			set
			{ _ImageOverride = value; }
		}

		[XmlIgnore]
		public string ImageOverrideResolved
		{
			// Not serialized; the stored path goes through Shell.LinkUtils.ResolvePath on every
			// read.
			get
			{ return Shell.LinkUtils.ResolvePath( _ImageOverride ); }
		}

		public Shell.Link Link
		{
			get
			{ return _Link; }
			set
			{
				// A null value is replaced with a new Shell.Link, so this setter never stores
				// null.
				if (value == null)
					value = new Shell.Link();

				_Link = value;
			}
		}

		#endregion

		#region Methods
		public static int CompareShortcutByName( DockShortcutData x, DockShortcutData y )
		{
			// Null entries sort before all non-null ones, and two nulls count as equal.
			if (x == null)
			{
				if (y == null)
				{
					return 0;
				}
				else
				{
					return -1;
				}
			}
			else
			{
				if (y == null)
				{
					return 1;
				}
				else
				{
					// An empty prefix counts as "A". For example, prefix "" with title "Mail"
					// gives "amail", and prefix "B" with title "Alpha" gives "balpha", so Mail
					// sorts first.
					string xLetter = "A", yLetter = "A";
					if (x.OrderPrefix != "")
						xLetter = x.OrderPrefix;
					if (y.OrderPrefix != "")
						yLetter = y.OrderPrefix;

					string xTitle = xLetter + x.Title;
					string yTitle = yLetter + y.Title;

					return xTitle.ToLower().CompareTo( yTitle.ToLower() );
				}
			}
		}

		#endregion

		/// <summary>
		/// The fields start as empty strings, so a new instance returns "" rather than null from
		/// its string properties.
		/// </summary>
		private string			_Title = "";
		private string			_ShortcutID = "";
		private string			_CategoryID = "";
		private string			_ToolTipText = "";
		private string			_ImageOverride = "";
		private int				_DefaultInt = 0;
		private string			_DefaultPairingName = "";
		private string			_OrderPrefix = "";
		private	Shell.Link		_Link = new Shell.Link();

		#region AppState Data
		//
		// Track which .lnk path this shortcut has been serialized to.
		// Doesn't get persisted in the serialized file - just so we
		// can track where this object came from.
		//
		[XmlIgnore]
		public string OriginalPathOfLink = "";

		#endregion

		public enum DefaultType
		{
			None,
			Default,
			DefaultOverride
		}

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to build instances when it
		/// reads XML.
		/// </summary>
		public DockShortcutData()
		{
		}
	}
}
