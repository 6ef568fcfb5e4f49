/*
 * Keeps the history and favorite article lists held in Settings. It finds entries by id, or by
 * keyword and language, and folds a newly loaded article into any entry that already matches. A
 * keyword lookup compares the keyword and every alternative keyword, ignoring case under the
 * current culture, and also requires the language codes to match. Adding either appends and
 * re-sorts, trimming history to MaxHistorySize, or merges the newer HTML, the access time and
 * alternative keywords into the existing entry. Copying between lists builds a new article with a
 * fresh id and its own saved file before merging it.
 */
using System;

using PelroVik.Mango.App.WikipediaSearch.Data;
using PelroVik.Mango.Utilities.IO;

namespace PelroVik.Mango.App.WikipediaSearch
{
    public static class CacheManager
    {
        public static Article GetArticleFromHistory(Guid id)
        {
            for (int i = 0; i < Settings.History.Count; i++)
            {
                Article article = Settings.History[i];
                // Ids are compared through their string forms, ignoring case. The first match in
                // list order wins, and the method returns null when nothing matches.
                if (string.Compare(article.Id.ToString(), id.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return article;
                }
            }
            return null;
        }

        public static Article GetArticleFromFavorites(Guid id)
        {
            for (int i = 0; i < Settings.Favorites.Count; i++)
            {
                Article article = Settings.Favorites[i];
                if (string.Compare(article.Id.ToString(), id.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return article;
                }
            }
            return null;
        }

        /// <summary>
        /// The article matches when its keyword or any alternative keyword equals the given keyword
        /// in the same language code; see CompareArticle.
        /// </summary>
        public static Article GetArticleFromFavorites(string keyword, Language language)
        {
            for (int i = 0; i < Settings.Favorites.Count; i++)
            {
                Article article = Settings.Favorites[i];
                if (CompareArticle(article, keyword, language))
                {
                    return article;
                }
            }
            return null;
        }

        public static Article GetArticleFromHistory(string keyword, Language language)
        {
            for (int i = 0; i < Settings.History.Count; i++)
            {
                Article article = Settings.History[i];
                if (CompareArticle(article, keyword, language))
                {
                    return article;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for null input. The copy saves its own file under the history directory
        /// first. If history already holds this keyword and language, the merge deletes that new
        /// file and returns the existing entry instead of the copy.
        /// </summary>
        public static Article CopyFavoriteToHistory(Article favoriteArticle)
        {
            if (favoriteArticle == null)
                return null;
            Article article = CopyArticle(favoriteArticle, ArticleType.History);
            return AddOrUpdateHistoryItem(article);
        }

        public static Article CopyHistoryToFavorite(Article historyArticle)
        {
            if (historyArticle == null)
                return null;
            Article article = CopyArticle(historyArticle, ArticleType.Favorite);
            return AddOrUpdateFavoriteItem(article);
        }

        public static Article AddOrUpdateHistoryItem(Article article)
        {
            if (article == null)
                return null;

            // An article in another language with the same keyword counts as a different entry.
            Article existingArticle = GetArticleFromHistory(article.Keyword, article.Language);
            if (null == existingArticle)
            {
                Settings.History.Add(article);
                Settings.History.Sort();
                // Article.CompareTo puts history-type articles newest first. So removing from the
                // end drops the least recently accessed entries until the count fits.
                while (Settings.History.Count > Settings.MaxHistorySize)
                {
                    Settings.History.RemoveAt(Settings.History.Count - 1);
                }
                Settings.History.OnCollectionChanged();
                return article;
            }

            // This must run before Accessed is overwritten, because CopyCachedContents keeps the
            // incoming HTML only when the incoming article is newer. If Accessed were set to now
            // first, the existing copy would always look newer and fresh HTML would be lost.
            CopyCachedContents(existingArticle, article);
            existingArticle.Accessed = DateTime.Now;
            // Merges only the incoming article's alternative keywords. Its main keyword is not
            // added, because it already matched the existing entry.
            CopyAlternativeKeywords(article, existingArticle);
            Settings.History.Sort();
            Settings.History.OnCollectionChanged();
            return existingArticle;
        }

        /// <summary>
        /// Works like AddOrUpdateHistoryItem, but favorites have no size limit. For favorite-type
        /// articles, CompareTo sorts by keyword.
        /// </summary>
        public static Article AddOrUpdateFavoriteItem(Article article)
        {
            if (article == null)
                return null;

            Article existingArticle = GetArticleFromFavorites(article.Keyword, article.Language);
            if (null == existingArticle)
            {
                Settings.Favorites.Add(article);
                Settings.Favorites.Sort();
                Settings.Favorites.OnCollectionChanged();
                return article;
            }

            CopyCachedContents(existingArticle, article);
            existingArticle.Accessed = DateTime.Now;
            CopyAlternativeKeywords(article, existingArticle);
            Settings.Favorites.Sort();
            Settings.Favorites.OnCollectionChanged();
            return existingArticle;
        }

        private static bool CompareArticle(Article article, string keyword, Language language)
        {
            // An empty keyword or a null language never matches.
            if (article == null || string.IsNullOrEmpty(keyword) || language == null)
                return false;
            bool keywordEqual = string.Compare(article.Keyword, keyword, StringComparison.CurrentCultureIgnoreCase) == 0;
            bool languageEqual = string.Compare(article.Language.LanguageCode, language.LanguageCode, StringComparison.CurrentCultureIgnoreCase) == 0;
            bool alternativeKeywordExist = false;

            for (int i = 0; i < article.AlternativeKeywords.Count; i++)
            {
                if (string.Compare(article.AlternativeKeywords[i], keyword, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    alternativeKeywordExist = true;
                    break;
                }
            }

            // Example: an article with Keyword "Paris", alternative "Paris, France" and language
            // code "en". A search for "paris, france" with "EN" matches. The same keyword with
            // "fr" does not.
            if (keywordEqual || alternativeKeywordExist)
                return languageEqual;
            return false;
        }

        private static Article CopyArticle(Article article, ArticleType articleType)
        {
            if (article == null)
                return null;
            // The copy takes the type of the list it goes to, so its file goes under that list's
            // directory and it sorts as that list does.
            Article copyArticle = new Article(Guid.NewGuid(), article.Keyword,
                                              article.Accessed, article.Language,
                                              articleType);

            // Alternative keywords are copied into the new article's own list, so later edits to
            // one list do not change the other.
            for (int i = 0; i < article.AlternativeKeywords.Count; i++)
            {
                copyArticle.AlternativeKeywords.Add(article.AlternativeKeywords[i]);
            }

            // Reading Html loads it from the source's file when it is not already in memory, so
            // the copy gets the content either way. SaveFile then creates a path for the copy,
            // because the constructor left FilePath empty.
            copyArticle.Html = article.Html;
            copyArticle.SaveFile();
            return copyArticle;
        }

        /// <summary>
        /// Appends each source keyword that the destination lacks, ignoring case. Example: a
        /// destination holding "A" and a source holding "a" and "B" leave the destination with "A"
        /// and "B".
        /// </summary>
        private static void CopyAlternativeKeywords(Article sourceArticle, Article destinationArticle)
        {
            if (sourceArticle.AlternativeKeywords.Count > 0)
            {
                for (int i = 0; i < sourceArticle.AlternativeKeywords.Count; i++)
                {
                    string alternativeKeyword = sourceArticle.AlternativeKeywords[i];
                    bool alternativeKeywordExist = false;

                    for (int j = 0; j < destinationArticle.AlternativeKeywords.Count; j++)
                    {
                        if (string.Compare(destinationArticle.AlternativeKeywords[j], alternativeKeyword, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            alternativeKeywordExist = true;
                            break;
                        }
                    }

                    if (!alternativeKeywordExist)
                    {
                        destinationArticle.AlternativeKeywords.Add(alternativeKeyword);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the two articles point at different files, compared case-sensitively. The
        /// newer HTML, judged by Accessed, ends up in the existing article's file, and the incoming
        /// article's file is then deleted. DeleteFile also clears the incoming article's FilePath.
        /// When the paths are equal, nothing happens.
        /// </summary>
        private static void CopyCachedContents(Article existingArticle, Article newArticle)
        {
            string oldFileName = existingArticle.FilePath;
            string newFileName = newArticle.FilePath;

            if (string.Compare(oldFileName, newFileName) != 0)
            {
                // A tie in Accessed keeps the existing HTML.
                if (existingArticle.Accessed < newArticle.Accessed)
                {
                    existingArticle.Html = newArticle.Html;
                    existingArticle.SaveFile();
                }
                // This deletion happens whether or not the HTML was taken, so each entry keeps a
                // single file on disk.
                newArticle.DeleteFile();
            }
        }
    }
}
