/*
 * XML-serialisable root holding an ordered list of dock categories, with a case-insensitive lookup
 * by category ID and a search for the position of the first separator entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MyDock
{
	namespace Data
	{
		[Serializable(), System.Xml.Serialization.XmlRoot("Contents")]
		public class DockData
		{
			List<DockCategoryData> _Categories = new List<DockCategoryData>();
			[System.Xml.Serialization.XmlElement("Category")]
			public List<DockCategoryData> Categories
			{
				get { return _Categories; }
				set { _Categories = value; }
			}

			[System.Xml.Serialization.XmlIgnore]
			public DockCategoryData this[String CategoryID]
			{
				get
				{
					//Always return the first one that matches.
					if (Categories == null)
						return null;
					DockCategoryData ret = null;
					foreach (DockCategoryData i in Categories)
					{
						if (i.IsSeparator) continue;
						// A single-shortcut category that already holds an item is never returned
						// here, even when its ID matches.
						if (i.IsSingleShortcut && i.Items.Count >= 1) continue;
						// Comparison lowercases both sides, so "Apps" and "apps" match; the first
						// eligible match wins.
						if (i.CategoryID.ToLower() != CategoryID.ToLower()) continue;
						ret = i;
						break;
					}
					return (ret);
				}
			}

			public int FindFirstSeparatorIndex()
			{
				for (int i = 0; i < Categories.Count; i++)
				{
					if (!Categories[i].IsSeparator) continue;
					return i;
				}

				// No separator, or an empty list, gives -1.
				return -1;
			}
		}
	}
}
