/*
 * Article is a cached Wikipedia page entry kept in history or favorites. It holds an id, keyword
 * and alternative keywords, language, last access time, list type and the storage path of its
 * HTML, plus table of contents, language links and scroll position. Every field except the HTML is
 * stored through DataContract. The HTML lives in its own isolated-storage file and is loaded
 * lazily from FilePath on first read. SaveFile picks a path under the type's directory on first
 * save, and DeleteFile removes the file and clears the path. CompareTo sorts favorites by keyword
 * and history newest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PelroVik.Mango.Utilities.IO;

namespace PelroVik.Mango.App.WikipediaSearch.Data
{
    [DataContract(Name = "Article")]
    public class Article : IComparable
    {
        private Guid _id;
        private string _keyword;
        /// <summary>
        /// These initializers give new articles empty lists. DataContractSerializer does not run
        /// them when deserializing, so stored articles take their lists from the data, which
        /// IsRequired demands.
        /// </summary>
        private List<string> _alternativeKeywords = new List<string>();
        private DateTime _accessed;
        private Language _language;
        /// <summary>
        /// The HTML is not a data member. It is held only in memory and in the file named by
        /// FilePath.
        /// </summary>
        private string _html;
        private List<Section> _tableOfContents = new List<Section>();
        private List<ArticleLanguage> _articleLanguages = new List<ArticleLanguage>();
        private string _filePath;
        private ArticleType _articleType;
        private int _pageHeight;
        private int _yPosition;
        
        public Article(Guid id, string keyword, DateTime accessed, Language language, string filePath, ArticleType articleType)
        {
            _id = id;
            _keyword = keyword;
            _accessed = accessed;
            _language = language;
            _filePath = filePath;
            _articleType = articleType;
        }

        /// <summary>
        /// An empty FilePath tells SaveFile to generate one from the type and id.
        /// </summary>
        public Article(Guid id, string keyword, DateTime accessed, Language language, ArticleType articleType)
            : this(id, keyword, accessed, language, string.Empty, articleType)
        { }

        /// <summary>
        /// Creates a new entry with a fresh id and the current time as its access time.
        /// </summary>
        public Article(string keyword, Language language, ArticleType articleType)
            : this(Guid.NewGuid(), keyword, DateTime.Now, language, articleType)
        {
            
        }

        public Article() : base() { }

        [DataMember(Name = "Id", IsRequired = true, Order = 1)]
        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        [DataMember(Name = "Keyword", IsRequired = true, Order = 2)]
        public string Keyword
        {
            get
            {
                return _keyword;
            }
            set
            {
                _keyword = value;
            }
        }

        [DataMember(Name = "Accessed", IsRequired = true, Order = 3)]
        public DateTime Accessed
        {
            get
            {
                return _accessed;
            }
            set
            {
                _accessed = value;
            }
        }

        [DataMember(Name = "Language", IsRequired = true, Order = 4)]
        public Language Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
            }
        }

        [DataMember(Name = "FilePath", IsRequired = true, Order = 6)]
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        [DataMember(Name = "ArticleType", IsRequired = true, Order = 7)]
        public ArticleType ArticleType
        {
            get
            {
                return _articleType;
            }
            set
            {
                _articleType = value;
            }
        }

        [DataMember(Name = "AlternativeKeywords", IsRequired = true, Order = 8)]
        public List<string> AlternativeKeywords
        {
            get
            {
                return _alternativeKeywords;
            }
            set
            {
                _alternativeKeywords = value;
            }
        }

        [DataMember(Name = "TableOfContents", IsRequired = true, Order = 9)]
        public List<Section> TableOfContents
        {
            get
            {
                return _tableOfContents;
            }
            set
            {
                _tableOfContents = value;
            }
        }

        [DataMember(Name = "ArticleLanguages", IsRequired = true, Order = 10)]
        public List<ArticleLanguage> ArticleLanguages
        {
            get
            {
                return _articleLanguages;
            }
            set
            {
                _articleLanguages = value;
            }
        }

        /// <summary>
        /// When no HTML is in memory and a path is set, the getter reads the file once and keeps
        /// the result. If the file content is empty, it is read again on each get.
        /// </summary>
        public string Html
        {
            get
            {
                if (string.IsNullOrEmpty(_html) && !string.IsNullOrEmpty(FilePath))
                {
                    _html = IsolatedStorage.GetFile(FilePath);
                }
                return _html;
            }
            set
            {
                _html = value;
            }
        }

        /// <summary>
        /// The URL is computed on every read from the keyword and language, and is never stored.
        /// </summary>
        public Uri Url
        {
            get
            {
                return Wikipedia.GetArticleUrl(Keyword, Language);
            }
        }

        /// <summary>
        /// Optional members: stored data that lacks them loads with 0.
        /// </summary>
        [DataMember(Name = "YPosition", IsRequired = false, Order = 11)]
        public int YPosition
        {
            get
            {
                return _yPosition;
            }
            set
            {
                _yPosition = value;
            }
        }

        [DataMember(Name = "PageHeight", IsRequired = false, Order = 12)]
        public int PageHeight
        {
            get
            {
                return _pageHeight;
            }
            set
            {
                _pageHeight = value;
            }
        }

        public override string ToString()
        {
            return this.Keyword;
        }

        #region IComparable Members

        /// <summary>
        /// The order depends on this article's type, and obj must be an Article. History swaps the
        /// arguments so that later access times sort first: an entry accessed at 11:00 comes before
        /// one accessed at 10:00. Favorites and any other type use a culture-sensitive keyword
        /// comparison.
        /// </summary>
        public int CompareTo(object obj)
        {
            switch (this.ArticleType)
            {
                case ArticleType.Favorite:
                    return String.Compare(this.Keyword, ((Article)obj).Keyword);
                case ArticleType.History:
                    return DateTime.Compare(((Article)obj).Accessed, this.Accessed);
            }
            return String.Compare(this.Keyword, ((Article)obj).Keyword);
        }

        /// <summary>
        /// Lowercases the first character and groups anything outside a–z under "#". "Zürich" gives
        /// "z", while "Émile" and "42" give "#". The keyword must not be empty.
        /// </summary>
        public static string GetFirstCharacterKey(Article article)
        {
            Char key = Char.ToLower(article.Keyword[0]);
            if ((key < 'a' || key > 'z'))
                key = '#';
            return key.ToString();
        }

        #endregion

        /// <summary>
        /// A path is chosen only when none is set: "History/&lt;id&gt;.html" for history articles
        /// and "Favorite/&lt;id&gt;.html" for all others. An existing path is reused, even if the
        /// type has changed since.
        /// </summary>
        public void SaveFile()
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                if (this.ArticleType == Data.ArticleType.History)
                {
                    FilePath = Path.Combine(Constants.General.HISTORY_DIRECTORY, this.Id.ToString() + ".html");
                }
                else
                {
                    FilePath = Path.Combine(Constants.General.FAVORITE_DIRECTORY, this.Id.ToString() + ".html");
                }
            }
            // Html goes through its getter here, so an article whose HTML is not in memory writes
            // back the contents of its current file.
            IsolatedStorage.SaveFile(FilePath, Html);
        }

        public void DeleteFile()
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                IsolatedStorage.DeleteFile(FilePath);
                // Clearing the path stops the Html getter from reading the deleted file, and makes
                // the next SaveFile create a new path. HTML already in memory is kept.
                FilePath = string.Empty;
            }
        }
    }
}
