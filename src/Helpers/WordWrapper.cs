using System;
using System.Collections.Generic;
using System.Text;

namespace TextHelper
{
    public static class WordWrapper
    {
        /// <summary>
        /// Breaks text into lines of at most width characters, at spaces; a word longer than a line
        /// is cut. Runs of spaces become one, and line breaks already in the text are kept. The
        /// lines are joined with '\n', e.g. WordWrap("Ít đá, nhiều sữa", 8) gives
        /// "Ít đá,\nnhiều\nsữa".
        /// </summary>
        public static string WordWrap(string text, int width)
        {
            if (string.IsNullOrEmpty(text) || width < 1) return text ?? "";

            var lines = new List<string>();
            foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                var line = new StringBuilder();
                foreach (var word in paragraph.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var rest = word;
                    while (rest.Length > 0)
                    {
                        if (line.Length == 0)
                        {
                            int take = Math.Min(width, rest.Length);
                            line.Append(rest, 0, take);
                            rest = rest.Substring(take);
                            if (rest.Length > 0)
                            {
                                lines.Add(line.ToString());
                                line.Clear();
                            }
                        }
                        else if (line.Length + 1 + rest.Length <= width)
                        {
                            line.Append(' ').Append(rest);
                            rest = "";
                        }
                        else
                        {
                            lines.Add(line.ToString());
                            line.Clear();
                        }
                    }
                }
                lines.Add(line.ToString());
            }
            return string.Join("\n", lines);
        }
    }
}
