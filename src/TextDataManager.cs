/*
 * Loads text strings into a singleton dictionary keyed by a numeric kind; the other data managers
 * use it to turn name and description kinds into text. Each line holds the kind, a tab, then the
 * text, and every backslash-n pair in the text becomes a real newline. A lookup of a missing kind
 * gives the kind's digits by default, or null when revealKind is false.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace CS
{
    public class TextDataManager
    {
        private static readonly TextDataManager instance = new TextDataManager();
        public static char[] Separators = { '\t' };
        protected Dictionary<uint, string> mDatas = new Dictionary<uint, string>();
        protected bool mLoaded = false;

        private TextDataManager() { }
        public static TextDataManager Instance { get { return instance; } }

        public bool IsLoaded()
        {
            return mLoaded;
        }

        public bool Load(string stream)
        {
            using (StringReader reader = new StringReader(stream)) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    if (string.IsNullOrEmpty(line))
                        continue;
                    // Only the first tab splits the line, so later tabs stay in the text; for
                    // example, "12\tA\tB" gives kind 12 and text "A\tB". A line with no tab gives
                    // cut -1, and Substring then throws.
                    int cut = line.IndexOfAny(Separators);
                    uint kind = uint.Parse(line.Substring(0, cut));
                    string data = line.Substring(cut + 1);
                    // Replace "\\n" (escaped \n) to real "\n";
                    data = data.Replace("\\n", "\n");
                    AddData(kind, data);
                }
            }
            mLoaded = true;
            return true;
        }
        /// <summary>
        /// TryGetValue sets text to null on a miss, so the initial string.Empty is never returned.
        /// For example, a missing kind 42 returns "42", or null when revealKind is false.
        /// </summary>
        public string GetData(uint kind, bool revealKind = true)
        {
            string text = string.Empty;
            if (!mDatas.TryGetValue(kind, out text)) {
                if (revealKind) {
                    // For dev debugging
                    text = kind.ToString();
                }
            }
            return text;
        }

        /// <summary>
        /// A later line with the same kind replaces the earlier text; the warning is the only sign
        /// of it.
        /// </summary>
        protected void AddData(uint kind, string data)
        {
            if (mDatas.ContainsKey(kind)) {
                Debug.LogWarning("A text data with the same kind " + kind + " already exists, will overwrite it with the new value.");
            }
            mDatas[kind] = data;
        }
    }
}
