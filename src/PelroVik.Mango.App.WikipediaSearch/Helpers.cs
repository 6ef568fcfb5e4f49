using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using PelroVik.Mango.App.WikipediaSearch.Data;

namespace PelroVik.Mango.App.WikipediaSearch
{
    public class Helpers
    {
        /// <summary>
        /// Searches the list of languages by name
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static Language GetSearchLanguageByName(string name)
        {
            for (int i = 0; i < Settings.SearchLanguageCollection.Count; i++)
            {
                Language l = Settings.SearchLanguageCollection[i];

                // The first match in collection order wins. An unmatched name returns null.
                if (String.Compare(l.Name, name, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0)
                    return l;
            }

            return null;
        }

        /// <summary>
        /// Searches the search languages by code.
        /// </summary>
        /// <param name="languageCode">The language code.</param>
        /// <returns></returns>
        public static Language GetSearchLanguageByCode(string languageCode)
        {
            for (int i = 0; i < Settings.SearchLanguageCollection.Count; i++)
            {
                Language l = Settings.SearchLanguageCollection[i];

                if (String.Compare(l.LanguageCode, languageCode, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0)
                    return l;
            }

            return null;
        }

        /// <summary>
        /// Strips all img elements from a given html document
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns></returns>
        public static string StripImagesFromHtml(string html)
        {
            // The lazy match ends at the first '>', so a '>' inside an attribute value leaves the
            // rest of the tag behind.
            return Regex.Replace(html, @"<img.*?>", String.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>
        /// Corrects the image urls by replacing 'src="//' with 'src="http://' 
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns></returns>
        public static string CorrectImageUrl(string html)
        {
            // Only double-quoted protocol-relative src values are rewritten. Single-quoted ones
            // keep the "//" form.
            return Regex.Replace(html, @"src=""//", @"src=""http://", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>
        /// Strips any inline style attributes 
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns></returns>
        public static string StripInlineStyles(string html)
        {
            // Removes the attribute up to the next double quote only. Single-quoted style values
            // are kept.
            return Regex.Replace(html, @"style="".*?""", String.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>
        /// Strips the wikipedia mobile page header.
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns></returns>
        public static string StripMobilePageHeader(string html)
        {
            // Removes the header div: from a div tag that mentions "header", lazily past
            // id='searchbox' and id='nav' to the second closing div after them. The (.|\n) groups
            // let the match cross line breaks, since '.' stops at '\n'. If any marker is missing,
            // nothing is removed.
            string noHeader = Regex.Replace(html, @"(<div.*?header)((.|\n)*?)(id='searchbox')((.|\n)*?)(id='nav')((.|\n)*?)(</div>)((.|\n)*?)(</div>)", String.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // The leading ".*" is greedy within one line, so the match may begin at an earlier div
            // tag on the same line as the notice.
            return Regex.Replace(noHeader, @"(<div.*mwm-message\smwm-notice)((.|\n)*?)</div>", String.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>
        /// Adds the mobile stylesheets.
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns></returns>
        public static string AddMobileStylesheets(string html)
        {
            string css = String.Format("<style type=\"text/css\">\r\n{0}\r\n{1}\r\n</style></head>",
                            PelroVik.Mango.App.WikipediaSearch.Resources.Code.MobileStylesheetDefault,
                            PelroVik.Mango.App.WikipediaSearch.Resources.Code.MobileStylesheetExtended);

            // Every "</head>" is replaced, and the replacement closes the head again. With no
            // closing head tag, no stylesheet is added.
            return Regex.Replace(html, @"</head>", css, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>
        /// Adds the javascript that will return the page height.
        /// Used to setup the auto scrolling function
        /// </summary>
        /// <param name="html">The HTML.</param>
        /// <returns></returns>
        public static string AddScrollJavascript(string html)
        {
            // Puts the scripts right after every "<head>" match, so the tag itself must be part of
            // the replacement text. A head tag with attributes is not matched, so no script is
            // added.
            string javascript = String.Format(
                "<head>\r\n" +
                  "<script language=\"javascript\" type=\"text/javascript\">\r\n{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}\r\n</script>",
                    PelroVik.Mango.App.WikipediaSearch.Resources.Code.ScrollToYJavascript,
                    PelroVik.Mango.App.WikipediaSearch.Resources.Code.ScrollToHeaderJavascript,
                    PelroVik.Mango.App.WikipediaSearch.Resources.Code.OffsetTopJavascript,
                    PelroVik.Mango.App.WikipediaSearch.Resources.Code.GetPageHeight,
                    PelroVik.Mango.App.WikipediaSearch.Resources.Code.GetYPosition,
                    PelroVik.Mango.App.WikipediaSearch.Resources.Code.AutoScrollPosition);

            html = Regex.Replace(html, @"<head>", javascript, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Only a bare "<body>" tag gets the onLoad handler. A body tag with attributes is left
            // without getPageHeight being called.
            html = Regex.Replace(html, @"<body>", "<body onLoad=\"getPageHeight()\">", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            return html;
        }

        /// <summary>
        /// Converts the unicode chars to HTML entities
        /// </summary>
        /// <param name="html">The html.</param>
        /// <returns></returns>
        public static string ConvertUnicodeCharsToHtml(string html)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in html)
            {
                int i = c;

                // Works per UTF-16 code unit, so a character outside the BMP becomes two entities,
                // one per surrogate. For example 'é' (233) becomes "&#233;", while ASCII up to
                // 0x7f, including '<' and '&', is copied unchanged.
                if (i > 0x7f)
                {
                    //we have a unicode character and hence we need to convert it into its HTML numerical equivalent
                    sb.Append("&#" + i.ToString(NumberFormatInfo.InvariantInfo) + ";");
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
    }
}
