// Stand-in for UnityEngine.TextGenerator (engine not available here): a plain layout with estimated glyph widths.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Lays text out as Text's default 14-point font might: a wide (CJK) character is 14 units, any other 7, a
    /// rich-text tag none; lines 16 high, broken only at '\n'. Positions are local to the rect, aligned by the anchor.
    /// characters holds one entry per character of the text plus one for the end; characterCountVisible is the length.
    /// </summary>
    public class TextGenerator
    {
        internal const int FontSize = 14, LineHeight = 16;
        private static readonly Regex sTag = new Regex(@"</?(b|i|size|color|material|quad)(=[^>]*)?>");

        private readonly List<UICharInfo> mCharacters = new List<UICharInfo>();
        private readonly List<UILineInfo> mLines = new List<UILineInfo>();

        public int characterCountVisible { get; private set; }
        public IList<UICharInfo> characters { get { return mCharacters; } }
        public int lineCount { get { return mLines.Count; } }
        public IList<UILineInfo> lines { get { return mLines; } }

        private static float[] Widths(string s)
        {
            var w = new float[s.Length];
            for (int i = 0; i < s.Length; i++)
                w[i] = s[i] == '\n' ? 0f : s[i] >= '\u2E80' ? FontSize : FontSize / 2f;
            foreach (Match m in sTag.Matches(s))
                for (int i = m.Index; i < m.Index + m.Length; i++) w[i] = 0f;
            return w;
        }

        /// <summary>Width of the widest line; lineCount gets the number of lines.</summary>
        internal static float Measure(string s, out int lineCount)
        {
            float[] w = Widths(s);
            float max = 0f, x = 0f;
            lineCount = 1;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\n') { lineCount++; x = 0f; }
                else if ((x += w[i]) > max) max = x;
            }
            return max;
        }

        /// <summary>Lays s out in the box whose top-left corner is (left, top).</summary>
        internal void Populate(string s, TextAnchor anchor, float left, float top, float width, float height)
        {
            mCharacters.Clear();
            mLines.Clear();
            float[] w = Widths(s);
            int total = s.Split('\n').Length;
            int column = (int)anchor % 3, row = (int)anchor / 3;
            float y = top - (height - total * LineHeight) * row / 2f;
            for (int start = 0; start <= s.Length; y -= LineHeight)
            {
                int end = s.IndexOf('\n', start);
                if (end < 0) end = s.Length;
                float lineWidth = 0f;
                for (int i = start; i < end; i++) lineWidth += w[i];
                float x = left + (width - lineWidth) * column / 2f;
                mLines.Add(new UILineInfo { startCharIdx = start, height = LineHeight, topY = y });
                for (int i = start; i < end; x += w[i], i++)
                    mCharacters.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = w[i] });
                mCharacters.Add(new UICharInfo { cursorPos = new Vector2(x, y) });
                start = end + 1;
            }
            characterCountVisible = s.Length;
        }
    }
}
