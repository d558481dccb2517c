using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using CommonText;

namespace CommonUtil
{
    /// <summary>
    /// Finds a fragment in a product description, optionally ignoring case, the difference of
    /// half- and full-width characters (BSD), blanks, line breaks and HTML tags. For example, with
    /// blanks and case ignored, "red  Shirt" in the text matches the fragment "redshirt".
    /// </summary>
    public class DescriptionComparator
    {
        private const string Blank = @"[ \t\u3000\u00a0]|&nbsp;";
        private const string BreakLine = @"\r|\n|<br\s*/?>";

        private readonly bool ignoreCase;
        private readonly bool ignoreBSD;
        private readonly bool ignoreBlank;
        private readonly bool ignoreBreakLine;
        private readonly bool ignoreHTML;

        public DescriptionComparator(bool ignoreCase, bool ignoreBSD, bool ignoreBlank, bool ignoreBreakLine)
            : this(ignoreCase, ignoreBSD, ignoreBlank, ignoreBreakLine, false)
        {
        }

        public DescriptionComparator(bool ignoreCase, bool ignoreBSD, bool ignoreBlank, bool ignoreBreakLine, bool ignoreHTML)
        {
            this.ignoreCase = ignoreCase;
            this.ignoreBSD = ignoreBSD;
            this.ignoreBlank = ignoreBlank;
            this.ignoreBreakLine = ignoreBreakLine;
            this.ignoreHTML = ignoreHTML;
        }

        /// <summary>
        /// The parts of the text that match the fragment, one per place, in order; none for an
        /// empty text or fragment. With ignoreHTML the text is searched without its tags, and the
        /// parts are taken from that text.
        /// </summary>
        public List<string> Match(string text, string fragment)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(fragment))
            {
                return result;
            }
            if (ignoreHTML)
            {
                text = stripHtml(text);
            }
            string pattern = BuildPattern(fragment);
            if (pattern.Length == 0)
            {
                return result;
            }
            foreach (Match m in Regex.Matches(text, pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None))
            {
                result.Add(m.Value);
            }
            return result;
        }

        /// <summary>
        /// The text without its HTML tags.
        /// </summary>
        public string stripHtml(string html)
        {
            return HtmlUtil.StripHtml(html);
        }

        /// <summary>
        /// One pattern per character of the fragment; the ignored blanks and line breaks are left
        /// out of the fragment and may stand between any two of its characters in the text.
        /// </summary>
        private string BuildPattern(string fragment)
        {
            List<string> gaps = new List<string>();
            if (ignoreBlank) gaps.Add(Blank);
            if (ignoreBreakLine) gaps.Add(BreakLine);
            string gap = gaps.Count == 0 ? "" : "(?:" + string.Join("|", gaps) + ")*";

            StringBuilder sb = new StringBuilder();
            foreach (char c in fragment)
            {
                if (ignoreBlank && Regex.IsMatch(c.ToString(), "^(?:" + Blank + ")$")) continue;
                if (ignoreBreakLine && (c == '\r' || c == '\n')) continue;
                if (sb.Length > 0) sb.Append(gap);
                sb.Append(CharPattern(c));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The character, or with ignoreBSD either of its half- and full-width forms.
        /// </summary>
        private string CharPattern(char c)
        {
            char other = c;
            if (c >= '\u0021' && c <= '\u007e') other = (char)(c + 0xfee0);
            else if (c >= '\uff01' && c <= '\uff5e') other = (char)(c - 0xfee0);
            else if (c == ' ') other = '\u3000';
            else if (c == '\u3000') other = ' ';
            if (!ignoreBSD || other == c)
            {
                return Regex.Escape(c.ToString());
            }
            return string.Format("[\\u{0:x4}\\u{1:x4}]", (int)c, (int)other);
        }
    }
}
