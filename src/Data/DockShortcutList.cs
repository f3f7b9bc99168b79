/*
 * XML-serialisable root that holds a list of shortcuts, each written as a Shortcut element under
 * Contents.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MyDock.Data
{
	[Serializable(), System.Xml.Serialization.XmlRoot("Contents")]
	public class DockShortcutList
	{
		List<DockShortcutData> _Shortcuts = new List<DockShortcutData>();
		[System.Xml.Serialization.XmlElement("Shortcut")]
		public List<DockShortcutData> Shortcuts
		{
			get { return _Shortcuts; }
			set { _Shortcuts = value; }
		}
	}
}
