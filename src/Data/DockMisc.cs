/*
 * Plain XmlSerializer containers: a list of rules for excluding desktop shortcuts, and a backup
 * record that holds settings as strings. Each rule carries a partial-match file name and an
 * exact-match file name, both empty by default, and a DeleteLink flag that defaults to false.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MyDock.Data
{
    [Serializable()]
    [XmlRoot("DesktopShortcutExclusions")]
    public class DesktopShortcutExclusionList
    {
        /// <summary>
        /// Each Shortcut element in the XML becomes one entry. The default is an empty list, not
        /// null.
        /// </summary>
        [XmlElement("Shortcut")]
        public List<DesktopShortcutExclusion> Shortcuts
        {
            get { return _Shortcuts; }
            set { _Shortcuts = value; }
        }
        private List<DesktopShortcutExclusion> _Shortcuts = new List<DesktopShortcutExclusion>();
    }

    [Serializable()]
    [XmlRoot("Shortcut")]
    public class DesktopShortcutExclusion
    {
        [XmlElement("FileName_PartialMatch")]
        public string FileName_PartialMatch
        {
            get { return _FileName_PartialMatch; }
            set { _FileName_PartialMatch = value; }
        }
        private string _FileName_PartialMatch = "";

        [XmlElement("FileName_ExactMatch")]
        public string FileName_ExactMatch
        {
            get { return _FileName_ExactMatch; }
            set { _FileName_ExactMatch = value; }
        }
        private string _FileName_ExactMatch = "";

        [XmlElement("DeleteLink")]
        public bool DeleteLink
        {
            get { return _DeleteLink; }
            set { _DeleteLink = value; }
        }
        private bool _DeleteLink = false;
    }

    [Serializable()]
    [XmlRoot("NETSettings")]
    public class DockBackupSettings
    {
        /// <summary>
        /// Property names and serialized values are kept as two independent lists. Nothing in this
        /// class pairs them up or keeps their lengths equal.
        /// </summary>
        public List<String> Properties
        {
            get { return _Properties; }
            set { _Properties = value; }
        }
        private List<String> _Properties = new List<String>();

        public List<String> SerializedValues
        {
            get { return _SerializedValues; }
            set { _SerializedValues = value; }
        }
        private List<String> _SerializedValues = new List<String>();
    }
}
