/*
 * Loads blocked words, tab-separated on each line, and escapes each one into a regular expression
 * that matches the word literally. IsValid rejects text that matches any word, ignoring case.
 * Filter replaces each match with asterisks taken from a mask sized to the longest stored pattern.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace CS
{
	public class BlockedTextDataManager
	{
		private static readonly BlockedTextDataManager instance = new BlockedTextDataManager();
		public static Char[]                        Separator;
		public static String[]                      EscapedCharacter;
		public static Char                          MaskCharacter;

		protected Boolean mLoaded;

		static BlockedTextDataManager()
		{
			Separator = new Char[] { '\t' };
			// The backslash is listed first so that the backslashes added for the later characters
			// are not escaped again.
			EscapedCharacter = new String[] { "\\", ".", "$", "^", "{", "[", "(", "|", ")", "*", "+", "?" };
			MaskCharacter = '*';
		}

		protected System.Collections.Generic.List<String> mDataList = new System.Collections.Generic.List<String>();
		protected String mMask = String.Empty;

		private BlockedTextDataManager()
		{
		}

		public static BlockedTextDataManager Instance
		{
			get
			{
				return instance;
			}
		}

		public Boolean IsLoaded()
		{
			return mLoaded;
		}

		public Boolean Load(String stream)
		{
			using(StringReader reader = new StringReader(stream))
			{
				Int32 maxLength = 0;

				String line;
				while((line = reader.ReadLine()) != null)
				{
					if(String.IsNullOrEmpty(line))
						continue;

					String[] items = line.Split(Separator);
					foreach(String data in items)
					{
						String dataTrim = data.Trim();
						if(!String.IsNullOrEmpty(dataTrim))
						{
							String escapedDataTrim = dataTrim;
							foreach(String ch in EscapedCharacter)
							{
								escapedDataTrim = escapedDataTrim.Replace(ch, "\\" + ch);
							}
							mDataList.Add(escapedDataTrim);
							if(escapedDataTrim.Length > maxLength)
							{
								maxLength = escapedDataTrim.Length;
							}
						}
					}
				}

				// Appends to mMask, so the mask is at least as long as the longest escaped pattern
				// and the Substring in Filter stays in range.
				for(Int32 i = 0; i < maxLength; ++i)
				{
					mMask += MaskCharacter;
				}
			}

			mLoaded = true;
			return true;
		}

		public Boolean IsValid(String text)
		{
			foreach(String pattern in mDataList)
			{
				// Returns false at the first matching word, so an empty list accepts all text.
				if(Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase))
				{
					return false;
				}
			}
			return true;
		}

		public String Filter(String text)
		{
			String filteredText = text;

			foreach(String pattern in mDataList)
			{
				// The replacement is the last pattern.Length characters of the mask, and that
				// length counts the added backslashes. For example, "a.b" is stored as "a\.b", so
				// each match becomes four asterisks.
				filteredText = Regex.Replace(filteredText, pattern, mMask.Substring(mMask.Length - pattern.Length), RegexOptions.IgnoreCase);
		    }

			return filteredText;
		}
	}
}
