using System.Text.RegularExpressions;

namespace CommonText
{
    /// <summary>
    /// Text helpers for HTML.
    /// </summary>
    public static class HtmlUtil
    {
        /// <summary>
        /// The text with its HTML tags removed, e.g. "&lt;p&gt;棉&lt;b&gt;T恤&lt;/b&gt;&lt;/p&gt;" gives "棉T恤".
        /// </summary>
        public static string StripHtml(string html)
        {
            return html == null ? null : Regex.Replace(html, "<[^>]*>", string.Empty);
        }
    }
}
