/*
 * Holds one dock category as an XML-serializable record: a titled group of shortcut items, or,
 * through two flags, a lone shortcut or a separator. The flags change what other members return. A
 * single-shortcut category takes its title from its first item and always reports itself as hidden
 * when empty, while a separator reports an empty title. The description round-trips through XML
 * with newlines written as " | ".
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MyDock.Data
{
    [Serializable]
    [XmlRoot("Category")]
    public class DockCategoryData
    {
        ~DockCategoryData()
        {
        }

        // Category-specific values
        private string _Title = "";
        [XmlAttribute("Title")]
        public string Title
        {
            get
            {
                // With IsSingleShortcut set, the title comes from SingleShortcut, which is
                // Items[0] or, when Items is empty, a fresh DockShortcutData on each call. The
                // single-shortcut check runs before the separator check, so a category with both
                // flags shows the shortcut's title.
                if (_IsSingleShortcut)
                    return SingleShortcut.Title;

                if (_IsSeparator)
                    return "";

                return _Title;
            }
            set
            {
                // The value goes to the shortcut and also to _Title, so clearing IsSingleShortcut
                // later still shows it. With an empty Items, the shortcut side writes to a
                // temporary object that is not kept.
                if (_IsSingleShortcut)
                    SingleShortcut.Title = value;

                _Title = value;
            }
        }
        private string _UniqueID = "";
        [XmlAttribute("ID")]
        public string CategoryID
        {
            get
            {
                // The ID is lower-cased only on read, so "Main" and "main" come out equal while
                // the field keeps the casing it was given.
                return _UniqueID.ToLower();
            }
            set
            {
                _UniqueID = value;
            }
        }
        private string _Description = "";
        [XmlElement("Description")]
        public string DescriptionXML
        {
            get
            {
                // Example: "a\nb" is written as "a | b" and read back as "a\nb". Text that already
                // contains " | " comes back with a newline in its place.
                return _Description.Replace("\n", " | ");
            }
            set
            {
                _Description = value.Replace(" | ", "\n");
            }
        }
        private string _ImagePath = "";
        private bool _AlwaysShowHelpText = false;
        private bool _HideIfEmpty = false;

        [XmlElement("IsSingleShortcut")]
        public bool IsSingleShortcut
        {
            get
            {
                return _IsSingleShortcut;
            }
            set
            {
                _IsSingleShortcut = value;
            }
        }
        [XmlElement("IsSeparator")]
        public bool IsSeparator
        {
            get
            {
                return _IsSeparator;
            }
            set
            {
                _IsSeparator = value;
            }
        }
        [XmlIgnore]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }
        public string ImagePath
        {
            get
            {
                return _ImagePath;
            }
            set
            {
                _ImagePath = value;
            }
        }
        public bool AlwaysShowHelpText
        {
            get
            {
                return _AlwaysShowHelpText;
            }
            set
            {
                _AlwaysShowHelpText = value;
            }
        }
        public bool HideIfEmpty
        {
            get
            {
                // Reads true for any single-shortcut category, whatever value was set.
                return (_HideIfEmpty || _IsSingleShortcut);
            }
            set
            {
                _HideIfEmpty = value;
            }
        }
        /// <summary>
        /// Unset, 0, is the field's default, so it can be told apart from an explicit No.
        /// </summary>
        public enum ExecuteOnDoubleClickSetting
        {
            Unset = 0,
            Yes = 1,
            No = -1
        }
        private ExecuteOnDoubleClickSetting _ExecuteOnDoubleClick = ExecuteOnDoubleClickSetting.Unset;
        public ExecuteOnDoubleClickSetting ExecuteOnDoubleClick
        {
            get
            {
                return _ExecuteOnDoubleClick;
            }
            set
            {
                _ExecuteOnDoubleClick = value;
            }
        }

        // Shortcut-speific values
        private List<DockShortcutData> _Items = new List<DockShortcutData>();
        [XmlElement("Shortcut")]
        public List<DockShortcutData> Items
        {
            get
            {
                return _Items;
            }
            set
            {
                _Items = value;
            }
        }
        private bool _IsSingleShortcut = false;
        private bool _Execute = false;
        private bool _IsSeparator = false;
        [XmlIgnore] // This is for backwards compatibility
        public DockShortcutData SingleShortcut
        {
            get
            {
                // Returns null whenever the flag is off. With XmlIgnore it is never stored and is
                // always derived from Items.
                if (!_IsSingleShortcut)
                    return null;

                if (Items.Count > 0)
                {
                    return Items[0];
                }
                else
                {
                    return new DockShortcutData();
                }
            }
        }

        /// <summary>
        /// Uses Title, so the flag rules above also apply to the displayed text.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }


}
