/*
 * Turns a language file loaded by XmlSerializer into a flat lookup array, so that UI text can be
 * fetched by number. DockLanguageDictionary and DockLanguageWord give the XML shape of the file.
 * DockLanguageDictionaryFast is built once from a loaded dictionary and then answers each Get call
 * by direct array indexing, using the original text wherever no translation is given.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace MyDock.Data
{
	public class DockLanguageDictionaryFast
	{
		private String[] Words = null;
		private int MaxIndex = -1;

		/// <summary>
		/// Sizes the array from the highest index seen. For example, words with indexes 0 and 3
		/// give a length of 4, and slots 1 and 2 stay empty strings.
		/// </summary>
		public DockLanguageDictionaryFast(DockLanguageDictionary Source)
		{
			if ((Source != null) && (Source.Words != null) && (Source.Words.Count > 0))
			{
				foreach( DockLanguageWord W in Source.Words)
				{
					MaxIndex = Math.Max(MaxIndex, W.Index);
				}

				if (MaxIndex >= 0)
				{
					Words = new string[MaxIndex + 1];

					for (int i=0;i<Words.Length;i++)
					{
						Words[i] = "";
					}

					foreach( DockLanguageWord W in Source.Words)
					{
						// Negative indexes are skipped, and a blank or whitespace-only translation
						// falls back to the original. If two words share an index, the later one
						// wins.
						if (W.Index >= 0) if (W.Translated.Trim() == "") Words[W.Index] = W.Original;
                               else Words[W.Index] = W.Translated;
					}
				}
			}
		}

		public bool Valid
		{
			get
			{
				return (MaxIndex >= 0);
			}
		}

		/// <summary>
		/// Any index outside 0..MaxIndex returns an empty string instead of throwing, and so does
		/// every call on a dictionary that is not Valid.
		/// </summary>
		public String Get(int Index)
		{
			if (Index < 0) return "";
			if (Index > MaxIndex) return "";

			return Words[Index];
		}
	}

	[Serializable()]
	[XmlRoot("language")]
	public class DockLanguageDictionary
	{
		[XmlElement("word")]
		public List<DockLanguageWord> Words
		{
			get { return _Words; }
			set { _Words = value; }
		}
		private List<DockLanguageWord> _Words = new List<DockLanguageWord>();
	}

	[Serializable()]
	[XmlRoot("word")]
	public class DockLanguageWord
	{
		[XmlAttribute("index")]
		public int Index
		{
			get { return _Index; }
			set { _Index = value; }
		}
		private int _Index = -1;

		[XmlElement("original")]
		public string OriginalXML 
		{ 
			get { return _OriginalXML; }
			set
			{
				_OriginalXML = value;
				// A pipe character in the stored XML text stands for a line break. The read-only
				// Original and Translated properties hold the converted text, while the XML
				// properties keep the raw form.
				_Original = value.Replace("|", "\n");
			} 
		}
		private string _OriginalXML = "";

		[XmlIgnore()]
		public string Original
		{ 
			get { return _Original; } 
		}
		private string _Original = "";

		[XmlElement("translated")]
		public string TranslatedXML
		{ 
			get { return _TranslatedXML; } 
			set
			{
				_TranslatedXML = value;
				_Translated = value.Replace("|", "\n");
			} 
		}
		private string _TranslatedXML = "";

		[XmlIgnore()]
		public string Translated
		{ 
			get { return _Translated; } 
		}
		private string _Translated = "";
	}
}
