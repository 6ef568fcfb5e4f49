/*
 * Describes one language version of an article: its language name, its title in that language and
 * its address. It is a data contract with three required members, serialized in that order. The
 * language code is worked out from the address host each time it is read, and ToString returns the
 * language name.
 */
using System;
using System.Text.RegularExpressions;

namespace PelroVik.Mango.App.WikipediaSearch.Data
{
    [System.Runtime.Serialization.DataContract(Name = "ArticleLanguage")]
    public class ArticleLanguage
    {
        #region Members

        private string _languageName = string.Empty;
        private string _articleTitle = string.Empty;
        private Uri _url;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the three values exactly as given, with no checks. An object built with a null
        /// url makes LanguageCode throw a NullReferenceException.
        /// </summary>
        public ArticleLanguage(string languageName, string articleTitle, Uri url)
        {
            _languageName = languageName;
            _articleTitle = articleTitle;
            _url = url;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the language name.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "LanguageName", IsRequired = true, Order = 1)]
        public string LanguageName
        {
            get { return _languageName; }
            set { _languageName = value; }
        }

        /// <summary>
        /// Gets or sets the article title.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "ArticleTitle", IsRequired = true, Order = 2)]
        public string ArticleTitle
        {
            get { return _articleTitle; }
            set { _articleTitle = value; }
        }

        /// <summary>
        /// Gets or sets the article URL.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "Url", IsRequired = true, Order = 3)]
        public Uri Url
        {
            get { return _url; }
            set { _url = value; }
        }

        #endregion

        #region Property Helpers

        /// <summary>
        /// Gets the language code based on the article URL.
        /// </summary>
        public string LanguageCode
        {
            get
            {
                Match regexMatch = Regex.Match(Url.ToString(), @"//(.*?)\.wikipedia\.org", RegexOptions.Singleline | RegexOptions.IgnoreCase);

                return regexMatch.Groups[1].Value;
            }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // List controls that show these objects without a template display this text, so they
            // show the language name.
            return LanguageName;
        }

        #endregion
    }
}
