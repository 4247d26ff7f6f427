/*
 * Turns a string with simple inline tags into styled text runs by scanning the tags in order with
 * a style stack. Each opening tag pushes a copy of the current style with one more property set,
 * each closing tag pops it, and text between tags becomes a run with the style on top. For example
 * "<b>Hi</b> there" gives "Hi" bold and " there" plain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace MessageCenterUI.Common
{
    /// <summary>
    /// One run of text with its style; hyperlink_index numbers the links from 0 in text order.
    /// </summary>
    public class HTML_FONT_STYLE
    {
        public string content;
        public int font;
        public int color;
        public bool bold;
        public bool italic;
        public bool underline;
        public bool hyperlink;
        public int hyperlink_index;

        internal HTML_FONT_STYLE Clone()
        {
            return (HTML_FONT_STYLE)MemberwiseClone();
        }
    }

    /// <summary>
    /// Splits text marked with &lt;b&gt;, &lt;i&gt;, &lt;u&gt;, &lt;a&gt; and
    /// &lt;font size="14" color="#RRGGBB"&gt; (nestable) into styled runs. Unknown or unbalanced
    /// tags give an empty list, so the caller shows the plain text.
    /// </summary>
    public class HTMLLanguageConvert
    {
        /// <summary>
        /// Group 1 holds the slash of a closing tag, group 2 the name and group 3 the raw attribute
        /// text.
        /// </summary>
        static readonly Regex Tag = new Regex(@"<(/?)(\w+)([^>]*)>");
        static readonly Regex Attr = new Regex(@"(\w+)\s*=\s*[""']?([^""'\s>]+)");

        public static List<HTML_FONT_STYLE> GetHTMLFromString(string text)
        {
            var result = new List<HTML_FONT_STYLE>();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }
            var open = new Stack<string>();
            var styles = new Stack<HTML_FONT_STYLE>();
            // This base style is never popped, because each pop follows a matched push, so text
            // outside tags gets font 0 and color 0.
            styles.Push(new HTML_FONT_STYLE());
            int links = 0;
            int pos = 0;
            // The appended <end> makes text after the last real tag flush as a run before the loop
            // breaks.
            foreach (Match m in Tag.Matches(text + "<end>"))
            {
                if (m.Index > pos)
                {
                    HTML_FONT_STYLE run = styles.Peek().Clone();
                    run.content = WebUtility.HtmlDecode(text.Substring(pos, m.Index - pos));
                    result.Add(run);
                }
                pos = m.Index + m.Length;
                string name = m.Groups[2].Value.ToLowerInvariant();
                if (m.Index == text.Length)
                {
                    break;
                }
                if (m.Groups[1].Value == "/")
                {
                    // Closing tags must match the latest open one, so "<b><i>x</b></i>" returns an
                    // empty list.
                    if (open.Count == 0 || open.Pop() != name)
                    {
                        return new List<HTML_FONT_STYLE>();
                    }
                    styles.Pop();
                    continue;
                }
                // Inherits the enclosing style: "<b>a<i>b</i></b>" yields "a" bold and "b" bold
                // and italic.
                HTML_FONT_STYLE style = styles.Peek().Clone();
                switch (name)
                {
                    case "b": style.bold = true; break;
                    case "i": style.italic = true; break;
                    case "u": style.underline = true; break;
                    case "a": style.hyperlink = true; style.hyperlink_index = links++; break;
                    case "font":
                        foreach (Match a in Attr.Matches(m.Groups[3].Value))
                        {
                            string value = a.Groups[2].Value;
                            if (a.Groups[1].Value == "size")
                            {
                                // Attribute names are case-sensitive, and a size that is not an
                                // integer throws FormatException out of the method.
                                style.font = int.Parse(value);
                            }
                            else if (a.Groups[1].Value == "color")
                            {
                                // "#FF8000" parses to 0xFF8000, which is 16744448.
                                style.color = int.Parse(value.TrimStart('#'), NumberStyles.HexNumber);
                            }
                        }
                        break;
                    default: return new List<HTML_FONT_STYLE>();
                }
                open.Push(name);
                styles.Push(style);
            }
            return open.Count == 0 ? result : new List<HTML_FONT_STYLE>();
        }
    }
}
