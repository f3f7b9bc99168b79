/*
 * Describes a settings dialog as an XmlSerializer tree: the settings root holds categories, each
 * category holds groups, and each group holds UI elements. Groups and elements are tied to a
 * separate settings object only by property name. IsVisible, IsChecked and SetChecked use
 * reflection to read or write public instance properties declared directly on that object's
 * runtime type, and any exception is swallowed, giving false or doing nothing. Group offset and
 * height are tracked in static fields shared by every SettingGroup, so they reflect all groups set
 * so far rather than a single group.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;

namespace MyDock.Data
{
	[Serializable()]
	[XmlRoot("settings")]
	public class SettingsScript
	{
		[XmlElement("settingcategory")]
		public List<SettingCategory> SettingCategories
		{
			get { return _SettingCategories; }
			set { _SettingCategories = value; }
		}
		private List<SettingCategory> _SettingCategories = new List<SettingCategory>();
	}

	[Serializable()]
	public class SettingCategory
	{
		[XmlAttribute("text")]
		public String Name
		{
			// Pipe characters in the category text become line breaks.
			get { return _Name.Replace("|", "\n"); }
			set { _Name = value; }
		}
		private String _Name = "";

		[XmlElement("settinggroup")]
		public List<SettingGroup> SettingGroups
		{
			get { return _SettingGroups; }
			set { _SettingGroups = value; }
		}
		private List<SettingGroup> _SettingGroups = new List<SettingGroup>();
	}

	[Serializable()]
	public class SettingGroup
	{
		[XmlAttribute("text")]
		public String Name
		{
			// Pipes become spaces, then doubled spaces are collapsed twice, so runs of up to four
			// spaces shrink to one. For example, "A | B" becomes "A   B", then "A  B", then "A B".
			get { return _Name.Replace("|", " ").Replace("  ", " ").Replace("  ", " "); }
			set { _Name = value; }
		}
		private String _Name = "";

		[XmlAttribute("id")]
		public String ID
		{
			get { return _ID; }
			set { _ID = value; }
		}
		private String _ID = "";

		[XmlAttribute("offset")]
		public int Offset
		{
			// The getter returns the static minimum across all groups, which starts at 100, not
			// this group's own value. Setting a smaller value lowers that shared minimum, so
			// groups given offsets 20 and 40 both read back 20.
			get { return _MinOffset; }
			set { if (value < _MinOffset) _MinOffset = value; _Offset = value; }
		}
		private int _Offset = 0;

		[XmlAttribute("leftpadding")]
		public int LeftPadding
		{
			get { return _LeftPadding; }
			set { _LeftPadding = value; }
		}
		private int _LeftPadding = 0;

		[XmlAttribute("height")]
		public int Height
		{
			// The getter returns the largest height set on any group so far, starting from 0. For
			// example, heights 30 and 50 both read back 50.
			get { return _MaxHeight; }
			set { if (value > _MaxHeight) _MaxHeight = value; _Height = value; }
		}
		private int _Height = 0;


		[XmlAttribute("visiblecheckfn")]
		public String VisibleCheckFn
		{
			get { return _VisibleCheckFn; }
			set { _VisibleCheckFn = value; }
		}
		private String _VisibleCheckFn = "";

		[XmlAttribute("visiblecheckcond")]
		public int VisibleCheckCond
		{
			get { return _VisibleCheckCond; }
			set { _VisibleCheckCond = value; }
		}
		private int _VisibleCheckCond = 0;


		/// <summary>
		/// With no check function the group is always visible. Otherwise the code reads an int
		/// property of that name and shows the group only when it equals VisibleCheckCond. A
		/// missing property or a non-int value hides the group.
		/// </summary>
		public bool IsVisible(object SettingsInterface)
		{
			if (VisibleCheckFn == "") return true;

			bool Result = false;
			try
			{
				Result = (int)SettingsInterface.GetType().InvokeMember(VisibleCheckFn,
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.GetProperty,
					null, SettingsInterface, null) == VisibleCheckCond;
			}
			catch (Exception) { }
			return Result;
		}


		[XmlElement("uielement")]
		public List<SettingUIElement> SettingUIElements
		{
			get { return _SettingUIElements; }
			set { _SettingUIElements = value; }
		}
		private List<SettingUIElement> _SettingUIElements = new List<SettingUIElement>();

		/// <summary>
		/// Shared by all SettingGroup instances, and nothing in this class resets them.
		/// </summary>
		static int _MinOffset = 100;
		static int _MaxHeight = 0;
	}

	[Serializable()]
	public class SettingUIElement
	{
		[XmlAttribute("type")]
		public String TypeString
		{
			get { return _TypeString; }
			set { _TypeString = value; }
		}
		private String _TypeString = "";

		[XmlAttribute("typeex")]
		public String TypeStringEx
		{
			get { return _TypeStringEx; }
			set { _TypeStringEx = value; }
		}
		private String _TypeStringEx = "";

		[XmlIgnore()]
		public String TypeStringFull
		{
			// Joins the two strings with no separator.
			get { return _TypeString + _TypeStringEx; }
		}

		public enum UIElementType
		{
			Unknown,
			Text,
			TextCat,
			AnimatedImage,
			About,
			Separator,
			Link,
			Image,
			Setting,
			Color,
            LocationSpecial
		};

		[XmlIgnore()]
		public UIElementType Type
		{
			// Matching ignores case. "set" and "color" are tested outside the else-if chain, and
			// since no branch of that chain matches them, they keep their result. "space" and
			// "hdr" both map to Text, "locationspecial" maps to Setting rather than
			// LocationSpecial, and any unlisted string gives Unknown.
			get
			{
				UIElementType Result = UIElementType.Unknown;

				if (TypeString.ToLower() == "set") Result = UIElementType.Setting;
				if (TypeString.ToLower() == "color") Result = UIElementType.Color;
				if (TypeString.ToLower() == "lnk") Result = UIElementType.Link;
				else if (TypeString.ToLower() == "sep") Result = UIElementType.Separator;
				else if (TypeString.ToLower() == "space") Result = UIElementType.Text;
				else if (TypeString.ToLower() == "txt") Result = UIElementType.Text;
				else if (TypeString.ToLower() == "txtcat") Result = UIElementType.TextCat;
				else if (TypeString.ToLower() == "about") Result = UIElementType.About;
				else if (TypeString.ToLower() == "animatedimage") Result = UIElementType.AnimatedImage;
				else if (TypeString.ToLower() == "hdr") Result = UIElementType.Text;
				else if (TypeString.ToLower() == "img") Result = UIElementType.Image;
				else if (TypeString.ToLower() == "LocationSpecial".ToLower()) Result = UIElementType.Setting;

				return Result;
			}
		}


		[XmlAttribute("option")]
		public String OptionProperty
		{
			get { return _OptionProperty; }
			set { _OptionProperty = value; }
		}
		private String _OptionProperty = "";

		[XmlAttribute("forcecheck")]
		public int ForceCheck
		{
			get { return _ForceCheck; }
			set { _ForceCheck = value; }
		}
		private int _ForceCheck = -1;


		[XmlAttribute("text")]
		public String Text
		{
			get { return _Text.Replace("|", "\n"); }
			set { _Text = value; }
		}
		private String _Text = "";

		[XmlAttribute("value")]
		public int Value
		{
			get { return _Value; }
			set { _Value = value; }
		}
		private int _Value = -1;

		[XmlAttribute("valueex")]
		public String ValueEx
		{
			get { return _ValueEx; }
			set { _ValueEx = value; }
		}
		private String _ValueEx = "";


		[XmlAttribute("visiblecheckfn")]
		public String VisibleCheckFn
		{
			get { return _VisibleCheckFn; }
			set { _VisibleCheckFn = value; }
		}
		private String _VisibleCheckFn = "";

		[XmlAttribute("visiblecheckcond")]
		public int VisibleCheckCond
		{
			get { return _VisibleCheckCond; }
			set { _VisibleCheckCond = value; }
		}
		private int _VisibleCheckCond = 0;

		[XmlAttribute("mouseoverpreview")]
		public bool PreviewOnMouseover
		{
			get { return _PreviewOnMouseover; }
			set { _PreviewOnMouseover = value; }
		}
		private bool _PreviewOnMouseover = false;

		[XmlAttribute("underlinesetting")]
		public int Underline
		{
			get { return _Underline; }
			set { _Underline = value; }
		}
		private int _Underline = 1;

		[XmlIgnore()]
		public bool UnderlineAlways
		{
			// A value of 1, the default, means underline on mouseover, and 2 means always
			// underline. Any other value makes both flags false.
			get { return (_Underline == 2); }
		}

		[XmlAttribute("underlinealways")]
		public bool UnderlineMouseover
		{
			get { return (_Underline == 1); }
		}

		[XmlAttribute("ghostcheck")]
		public bool ShowGhostedCheckbox
		{
			get { return _ShowGhostedCheckbox; }
			set { _ShowGhostedCheckbox = value; }
		}
		private bool _ShowGhostedCheckbox = false;


		[XmlAttribute("usesapply")]
		public bool UsesApply
		{
			get { return _UsesApply; }
			set { _UsesApply = value; }
		}
		private bool _UsesApply = false;

		public bool IsChecked(object SettingsInterface)
		{
			// Only Setting, Color and Link elements that have an option name can report checked.
			if (OptionProperty == "") return false;
			if ((Type != UIElementType.Setting) && (Type != UIElementType.Color) && (Type != UIElementType.Link)) return false;

			bool Result = false;
			try
			{
				// A non-empty ValueEx switches to a string comparison against the property named
				// OptionProperty plus "Ex". Otherwise Value is compared with the int property
				// OptionProperty. Any reflection or cast failure leaves the result false.
				if (_ValueEx != "") 
					Result = (ValueEx == (String)SettingsInterface.GetType().InvokeMember(OptionProperty + "Ex",
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.GetProperty,
					null, SettingsInterface, null));
				else
					Result = (Value == (int)SettingsInterface.GetType().InvokeMember(OptionProperty,
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.GetProperty,
					null, SettingsInterface, null));
			}
			catch (Exception) { }
			return Result;
		}

		public void SetChecked(object SettingsInterface)
		{
			// Writes this element's value back using the same choice between the Ex string
			// property and the int property, so a later IsChecked call matches it. Errors from a
			// missing or unwritable property are swallowed.
			if ((Type != UIElementType.Setting) && (Type != UIElementType.Link) && (Type != UIElementType.Color)) return;

			try
			{
				if (_ValueEx != "") 
					SettingsInterface.GetType().InvokeMember(OptionProperty + "Ex",
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.SetProperty,
					null, SettingsInterface, new object[] { ValueEx });
				else 
					SettingsInterface.GetType().InvokeMember(OptionProperty,
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.SetProperty,
					null, SettingsInterface, new object[] { Value });
			}
			catch (Exception) { }
		}


		public bool IsVisible(object SettingsInterface)
		{
			// Applies the same rule as SettingGroup.IsVisible to a single element: no check
			// function means visible, and a failure means hidden.
			if (VisibleCheckFn == "") return true;

			bool Result = false;
			try
			{
				Result = (int)SettingsInterface.GetType().InvokeMember(VisibleCheckFn,
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.GetProperty,
					null, SettingsInterface, null) == VisibleCheckCond;
			}
			catch (Exception) { }
			return Result;
		}

	}
}
