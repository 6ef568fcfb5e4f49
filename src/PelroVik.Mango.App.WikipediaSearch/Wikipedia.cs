/*
 * Fetches Wikipedia content through the static DownloadManager and turns the responses into search
 * suggestions, a validated title, or a finished Article. Each download is tagged with a request
 * name and an argument, and the two DownloadManager handlers dispatch on that name. Getting an
 * article is a chain of three downloads: the mobile page, then the section list, then the language
 * links. The next request starts only after the previous reply has been parsed, and only the last
 * step raises RetrieveArticleFinished. The constructor subscribes to static events, so each
 * instance keeps handling downloads until Dispose unsubscribes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using PelroVik.Mango.App.WikipediaSearch.Data;
using PelroVik.Mango.Utilities.Net;

using System.IO;
using System.Xml;

namespace PelroVik.Mango.App.WikipediaSearch
{
    /// <summary>
    /// Provides functionality for retrieving and parsing articles from Wikipedia.
    /// </summary>
    public class Wikipedia : IDisposable 
    {
        #region Delegates

        /// <summary>
        /// These are the handler shapes for the public events. Each failure event receives only a
        /// message string.
        /// </summary>
        public delegate void DownloadFailedDelegate(string message);
        public delegate void RetrieveArticleFinishedDelegate(Article article);
        public delegate void RetrieveSearchSuggestionsDelegate(List<string> searchSuggestions);
        public delegate void ValidateKeywordFinishedDelegate(string validatedKeyword);

        #endregion

        #region Constants

        /// <summary>
        /// The placeholders are the language code, the maximum number of suggestions, and the
        /// URL-encoded keyword. The opensearch action returns a JSON array.
        /// </summary>
        const string SEARCH_URL = "http://{0}.wikipedia.org/w/api.php?action=opensearch&format=json&limit={1}&search={2}";
        const string VALIDATE_KEYWORD_URL = "http://{0}.wikipedia.org/w/api.php?action=query&format=json&titles={1}&redirects";
        /// <summary>
        /// Article pages come from the mobile host. The table of contents, language links and
        /// keyword checks use api.php on the regular host.
        /// </summary>
        const string ARTICLE_URL = "http://{0}.m.wikipedia.org/wiki/{1}";
        /// <summary>
        /// This has the same shape as ARTICLE_URL. Its second placeholder is filled with the
        /// language's RandomArticleExtension.
        /// </summary>
        const string RANDOM_ARTICLE_URL = "http://{0}.m.wikipedia.org/wiki/{1}";
        const string SECTIONS_URL = "http://{0}.wikipedia.org/w/api.php?action=parse&page={1}&prop=sections&format=xml";
        const string LANGUAGES_URL = "http://{0}.wikipedia.org/w/api.php?action=parse&page={1}&prop=languageshtml&format=xml";
        const string EXTENDED_ARTICLE_URL = "http://{0}.wikipedia.org/w/api.php?action=parse&page={1}&format=xml";
        const string MOBILE_HOME_URL = "http://{0}.m.wikipedia.org/";

        #endregion

        #region Constructors

        /// <summary>
        /// Both handlers are added to static events. An instance that is never disposed stays
        /// reachable through them and keeps reacting to every download.
        /// </summary>
        public Wikipedia()
        {
            PelroVik.Mango.Utilities.Net.DownloadManager.DownloadFinished += new PelroVik.Mango.Utilities.Net.DownloadManager.DownloadFinishedDelegate(DownloadManager_DownloadFinished);
            PelroVik.Mango.Utilities.Net.DownloadManager.DownloadFailed += new Utilities.Net.DownloadManager.DownloadFailedDelegate(DownloadManager_DownloadFailed);
        }

        #endregion

        #region Public Events

        public event ValidateKeywordFinishedDelegate ValidateKeywordFinished;
        public event RetrieveSearchSuggestionsDelegate RetrieveSearchSuggestionsFinished;
        public event RetrieveArticleFinishedDelegate RetrieveArticleFinished;

        public event DownloadFailedDelegate ValidateKeywordFailed;
        public event DownloadFailedDelegate RetrieveSearchSuggestionsFailed;
        public event DownloadFailedDelegate RetrieveArticleFailed;
        
        #endregion

        #region Event Handlers

        /// <summary>
        /// A failure in any of the four steps of article retrieval (TOC, LANGUAGES, RANDOM,
        /// ARTICLE) is reported through the single RetrieveArticleFailed event. Names that match no
        /// case are ignored.
        /// </summary>
        void DownloadManager_DownloadFailed(string message, string requestName, object requestArgument)
        {
            switch (requestName.ToUpperInvariant())
            {
                case "VALIDATEKEYWORD":
                    if (ValidateKeywordFailed != null)
                    {
                        ValidateKeywordFailed(message);
                    }
                    break;
                case "SEARCHSUGGESTIONS":
                    if (RetrieveSearchSuggestionsFailed != null)
                    {
                        RetrieveSearchSuggestionsFailed(message);
                    }
                    break;
                case "TOC":
                case "LANGUAGES":
                case "RANDOM":
                case "ARTICLE":
                    if (RetrieveArticleFailed != null)
                    {
                        RetrieveArticleFailed(message);
                    }
                    break;

            }
        }

        /// <summary>
        /// Every Wikipedia instance subscribes to the static DownloadManager events, so each live
        /// instance receives every finished download and dispatches on the request name, compared
        /// case-insensitively via ToUpperInvariant, whatever the phone's language.
        /// </summary>
        void DownloadManager_DownloadFinished(string data, Uri responseUri, string requestName, object requestArgument)
        {
            switch (requestName.ToUpperInvariant())
            {
                case "RANDOM":
                    // A random article's title is not known when it is requested. It is read from
                    // the final response address, so responseUri is passed on.
                    ParseRandomArticle(data, responseUri, (Article)requestArgument);
                    break;
                case "VALIDATEKEYWORD":
                    ParseValidateKeyword(data);
                    break;
                case "SEARCHSUGGESTIONS":
                    // The argument is the DateTime.Now stamp set by RetrieveSearchSuggestions. A
                    // reply is parsed only if its stamp is newer than the last one parsed. For
                    // example, with requests stamped t1 < t2, if the t2 reply arrives first it
                    // sets the marker to t2, and the later t1 reply is dropped.
                    DateTime requestDate = (DateTime)requestArgument;

                    if (requestDate > _lastSearchSuggestionRequest)
                    { 
                        _lastSearchSuggestionRequest = requestDate;
                        ParseSearchSuggestions(data);
                    }

                    break;
                case "ARTICLE":
                    ParseArticle(data, (Article)requestArgument);
                    break;
                case "TOC":
                    ParseTableOfContents(data, (Article)requestArgument);
                    break;
                case "LANGUAGES":
                    ParseArticleLanguages(data, (Article)requestArgument);
                    break;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The article starts with an empty keyword. ParseRandomArticle fills it in from the
        /// address the response came from, before the normal article chain runs.
        /// </summary>
        public void GetRandomArticle(Data.Language language)
        {
            Uri url = new Uri(string.Format(RANDOM_ARTICLE_URL, language.LanguageCode, language.RandomArticleExtension));
            Article article = new Article(string.Empty, language, ArticleType.History);

            DownloadManager.Download(url, ResponseEncoding.UTF, "Random", article);
        }

        /// <summary>
        /// Validates a keyword against Wikipedia guidelines and corrects any spelling inaccuracies.
        /// </summary>
        /// <param name="keyword">The keyword to validate.</param>
        /// <param name="language">The search language.</param>
        public void ValidateKeyword(string keyword, Data.Language language)
        {
            // The keyword is URL-encoded and its spaces are left as they are. The "redirects" flag
            // in the query makes the API follow redirects, so the title that comes back can differ
            // from the keyword.
            Uri url = new Uri(string.Format(VALIDATE_KEYWORD_URL, language.LanguageCode, System.Net.HttpUtility.UrlEncode(keyword)));

            DownloadManager.Download(url, ResponseEncoding.UTF, "ValidateKeyword", null);
        }

        /// <summary>
        /// Retrieves a list of suggestions based on the provided keyword.
        /// </summary>
        /// <param name="keyword">The keyword to search.</param>
        /// <param name="language">The search language.</param>
        /// <param name="searchSuggestionsCount">The number of suggestions to pull back.</param>
        public void RetrieveSearchSuggestions(string keyword, Data.Language language, int searchSuggestionsCount)
        {
            Uri url = new Uri(string.Format(SEARCH_URL, language.LanguageCode, searchSuggestionsCount, System.Net.HttpUtility.UrlEncode(keyword)));

            // The send time travels with the request, so that out-of-order replies can be told
            // apart in the finished handler.
            DownloadManager.Download(url, ResponseEncoding.UTF, "SearchSuggestions", DateTime.Now);
        }

        /// <summary>
        /// Retrieves a single Wikipedia article based on the provided keyword.
        /// </summary>
        /// <param name="keyword">The keyword to search.</param>
        /// <param name="language">The search language.</param>
        public void RetrieveArticle(string keyword, Data.Language language)
        {
            Uri url = GetArticleUrl(keyword, language);
            Article article = new Article(keyword, language, ArticleType.History);

            // This starts the article chain. The same Article object is passed through each later
            // request as its argument, and each step adds its part to it.
            DownloadManager.Download(url, ResponseEncoding.UTF, "Article", article);
        }

        /// <summary>
        /// This is public and static, so callers can build an article address without an instance.
        /// </summary>
        public static Uri GetArticleUrl(string keyword, Data.Language language)
        {
            string encodedKeyword = string.Empty;

            // Only the text after the last slash is URL-encoded. The part before it, slash
            // included, is kept as a path prefix. RightToLeft makes the lazy groups split at the
            // last slash, and the anchor keeps the whole prefix. For example, "A/B c" becomes
            // "A/B_c".
            if (keyword.Contains("/"))
            {
                Match regexMatch = Regex.Match(keyword, @"^(.*?/)(.*?)$", RegexOptions.RightToLeft);

                string lastSegment = System.Net.HttpUtility.UrlEncode(regexMatch.Groups[2].Value.Replace(" ", "_"));
                string prefix = regexMatch.Groups[1].Value;

                encodedKeyword = string.Format("{0}{1}", prefix, lastSegment);
            }
            else
            {
                // Spaces become underscores before encoding. For example, "New York" becomes
                // "New_York".
                encodedKeyword = System.Net.HttpUtility.UrlEncode(keyword.Replace(" ", "_"));
            }

            Uri url = new Uri(string.Format(ARTICLE_URL, language.LanguageCode, encodedKeyword));
            return url;
        }

        #endregion

        #region Private Methods

        private void GetTableOfContents(Article article)
        {
            // Unlike GetArticleUrl, this encodes the whole keyword, slashes included. Spaces
            // become underscores here as well.
            string keyword = System.Net.HttpUtility.UrlEncode(article.Keyword.Replace(" ", "_"));
            Uri url = new Uri(string.Format(SECTIONS_URL, article.Language.LanguageCode, keyword));

            DownloadManager.Download(url, ResponseEncoding.UTF, "TOC", article);
        }

        private void GetArticleLanguages(Article article)
        {
            string keyword = System.Net.HttpUtility.UrlEncode(article.Keyword.Replace(" ", "_"));
            Uri url = new Uri(string.Format(LANGUAGES_URL, article.Language.LanguageCode, keyword));

            // Request name "Languages" matches the "LANGUAGES" case, because names are upper-cased
            // before they are compared.
            DownloadManager.Download(url, ResponseEncoding.UTF, "Languages", article);
        }

        #endregion

        #region Private Parsing Methods

        private void ParseRandomArticle(string data, Uri responseUri, Article article)
        {
            // The title is the last path segment of the final address. For example,
            // ".../wiki/Red_Fox" gives "Red_Fox", which is decoded and turned into "Red Fox".
            string fullUrl = responseUri.ToString();
            string keywordUrl = fullUrl.Substring(fullUrl.LastIndexOf("/") + 1, fullUrl.Length - fullUrl.LastIndexOf("/") - 1);
            article.Keyword = System.Net.HttpUtility.UrlDecode(keywordUrl).Replace("_", " ");

            ParseArticle(data, article);
        }

        /// <summary>
        /// Parses the keyword validation result from Wikipedia.
        /// </summary>
        /// <param name="data">The data to parse.</param>
        private void ParseValidateKeyword(string data)
        {
            try
            {
                string validatedKeyword = string.Empty;

                // If the text "missing" appears anywhere in the response, the result stays empty,
                // and the empty string is still reported through ValidateKeywordFinished.
                if (!data.Contains("missing"))
                {
                    try
                    {
                        // Once the braces are removed, the response ends with "title":"X".
                        // LastIndexOf finds the t, and adding 8 skips title":" to land on X. The
                        // length passed leaves out the closing quote. For example, "title":"Paris"
                        // gives Paris.
                        string strippedData = data.Replace("{", "").Replace("}", "");
                        int startIndex = strippedData.LastIndexOf("title") + 8;

                        validatedKeyword = strippedData.Substring(startIndex, strippedData.Length - startIndex - 1);
                    }
                    catch { }
                }

                if (ValidateKeywordFinished != null)
                {
                    // An empty string means the title was missing or could not be read. That case
                    // counts as finished, not failed.
                    ValidateKeywordFinished(Utilities.Net.HttpUtility.CorrectEncoding(validatedKeyword));
                }
            }
            catch (Exception ex)
            {
                if (ValidateKeywordFailed != null)
                {
                    ValidateKeywordFailed(ex.Message);
                }
            }
        }

        /// <summary>
        /// Parses the search suggestions result from Wikipedia.
        /// </summary>
        /// <param name="rawSearchSuggestions">The data to parse.</param>
        private void ParseSearchSuggestions(string rawSearchSuggestions)
        {
            try
            {
                // An opensearch reply looks like ["par",["Paris","Parrot"]]. With the brackets
                // gone it becomes "par","Paris","Parrot".
                rawSearchSuggestions = rawSearchSuggestions.Replace("[", "").Replace("]", "");

                // Split between quoted titles, so a comma inside a title stays in it.
                string[] startList = rawSearchSuggestions.Replace("\",\"", "\n").Replace("\"", "").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                // A single entry means only the echoed query came back, so an empty list is
                // reported.
                if (startList.Length <= 1)
                {
                    if (RetrieveSearchSuggestionsFinished != null)
                    {
                        RetrieveSearchSuggestionsFinished(new List<string>());
                    }

                    return;
                }

                List<string> searchSuggestions = new List<string>(startList);
                // The first entry is the query text itself, not a suggestion.
                searchSuggestions.RemoveAt(0);

                for (int i = 0; i < searchSuggestions.Count; i++)
                {
                    searchSuggestions[i] = Utilities.Net.HttpUtility.CorrectEncoding(searchSuggestions[i]).Trim();
                }

                if (RetrieveSearchSuggestionsFinished != null)
                {
                    RetrieveSearchSuggestionsFinished(searchSuggestions);
                }

            }
            catch (Exception ex)
            {
                if (RetrieveSearchSuggestionsFailed != null)
                {
                    RetrieveSearchSuggestionsFailed(ex.Message);
                }
            }

        }

        /// <summary>
        /// Parses the article result from Wikipedia.
        /// </summary>
        /// <param name="data">The data to parse.</param>
        /// <param name="article">The article object.</param>
        private void ParseArticle(string data, Article article)
        {
            // The page text goes through the Helpers calls in this fixed order, and the result
            // becomes article.Html. RetrieveArticleFinished is not raised here. Any exception from
            // the Helpers calls stops the chain and raises RetrieveArticleFailed.
            try
            {
                // Add scripts to the page.
                //
                data = Helpers.AddScrollJavascript(data);
                data = Helpers.CorrectImageUrl(data);
                data = Helpers.StripMobilePageHeader(data);
                data = Helpers.AddMobileStylesheets(data);

                article.Html = Helpers.ConvertUnicodeCharsToHtml(data);

                // Now call another method to get the TOC and Language lists
                // for this article.
                //
                GetTableOfContents(article);
            }
            catch (Exception ex)
            {
                if (RetrieveArticleFailed != null)
                {
                    RetrieveArticleFailed(ex.Message);
                }
            }

        }

        /// <summary>
        /// Parses the article table of contents result from Wikipedia.
        /// </summary>
        /// <param name="data">The data to parse.</param>
        /// <param name="article">The article object.</param>
        private void ParseTableOfContents(string data, Article article)
        {
            try
            {
                List<Section> sections = new List<Section>();
                // A first entry is added for the top of the page. It uses the article keyword as
                // its text, number "0" and the anchor "content_wrapper", so the list is never
                // empty.
                sections.Add(new Section(1, 2, "0", article.Keyword, "content_wrapper"));

                // The string is turned back into bytes so that XmlReader can read it from a
                // stream.
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(data)))
                {
                    using (XmlReader reader = XmlReader.Create(ms))
                    {
                        while (reader.Read())
                        {
                            // Only "s" elements with a non-empty index attribute become sections.
                            // Any other "s" node, such as an end tag with no attributes, is
                            // skipped.
                            if (reader.Name == "s")
                            {
                                string tocLevel = reader["toclevel"];
                                string level = reader["level"];
                                string number = reader["number"];
                                string line = reader["line"];
                                string anchor = reader["anchor"];
                                string index = reader["index"];

                                if (!string.IsNullOrEmpty(index))
                                {
                                    // int.Parse throws on a missing or non-numeric level. That
                                    // ends the whole chain through the catch below.
                                    Section section = new Section(int.Parse(tocLevel), int.Parse(level), number, line, anchor);
                                    sections.Add(section);
                                }
                            }
                        }
                    }
                }

                article.TableOfContents = sections;

                // Now call another method to get the languages for this
                // article.
                //
                GetArticleLanguages(article);
            }
            catch (Exception ex)
            {
                if (RetrieveArticleFailed != null)
                {
                    RetrieveArticleFailed(ex.Message);
                }
            }
        }

        /// <summary>
        /// Parses the article language list result from Wikipedia.
        /// </summary>
        /// <param name="data">The data to parse.</param>
        /// <param name="article">The article object.</param>
        private void ParseArticleLanguages(string data, Article article)
        {
            try
            {
                List<ArticleLanguage> articleLanguages = new List<ArticleLanguage>();

                // Get the layer which containes the languages.
                //
                Match match = Regex.Match(data, "<languageshtml.*?>(.*?)</languageshtml>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                // If there is no languageshtml element, the match fails and this is an empty
                // string. The article then finishes with an empty language list.
                string rawLanguageHtml = match.Groups[1].Value;

                // The link markup is HTML-decoded before the anchor tags are matched, one match
                // per <a>…</a> pair.
                MatchCollection matches = Regex.Matches(System.Net.HttpUtility.HtmlDecode(rawLanguageHtml), "<a.*?>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                for (int i = 0; i < matches.Count; i++)
                {
                    string rawLink = matches[i].ToString();

                    string linkText = Regex.Replace(rawLink, "<.*?>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    string url = Regex.Match(rawLink, "href=\"(.*?)\"", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;
                    string hoverText = Regex.Match(rawLink, "title=\"(.*?)\"", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;

                    // A link whose href is not an absolute address is passed over.
                    Uri languageUrl;
                    if (Uri.TryCreate(url, UriKind.Absolute, out languageUrl))
                        articleLanguages.Add(new ArticleLanguage(linkText, hoverText, languageUrl));
                }

                article.ArticleLanguages = articleLanguages;

                // If this far, the article can safley be passed back to the UI.
                //
                if (RetrieveArticleFinished != null)
                {
                    // This is the end of the chain. The article now has its HTML, its table of
                    // contents and its language list.
                    RetrieveArticleFinished(article);
                }
            }
            catch (Exception ex)
            {
                if (RetrieveArticleFailed != null)
                {
                    RetrieveArticleFailed(ex.Message);
                }
            }
        }

        /// <summary>
        /// Removing a new delegate instance works because removal matches on target and method.
        /// Each instance must be disposed, or its handlers stay on the static events.
        /// </summary>
        public void Dispose()
        {
            PelroVik.Mango.Utilities.Net.DownloadManager.DownloadFinished -= new PelroVik.Mango.Utilities.Net.DownloadManager.DownloadFinishedDelegate(DownloadManager_DownloadFinished);
            PelroVik.Mango.Utilities.Net.DownloadManager.DownloadFailed -= new Utilities.Net.DownloadManager.DownloadFailedDelegate(DownloadManager_DownloadFailed);
        }
        #endregion
        
        /// <summary>
        /// This is static, so the newest-stamp rule for suggestions is shared by all instances. It
        /// starts at MinValue, so the first reply is always accepted.
        /// </summary>
        private static DateTime _lastSearchSuggestionRequest = DateTime.MinValue;

    }
}
