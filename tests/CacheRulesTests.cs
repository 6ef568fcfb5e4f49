/*
 * Checks the CacheManager rules for the History and Favorites lists kept in Settings: lookup,
 * merging of duplicate entries, the history size limit, sort orders and where article files are
 * stored. The tests call CacheManager directly, and a Saved helper writes each article's HTML to
 * isolated storage first. The constructor replaces both static lists, and xUnit builds a new
 * instance for every test, so each test starts with empty lists.
 */
using System;
using System.IO;
using System.Linq;
using PelroVik.Mango.App.WikipediaSearch;
using PelroVik.Mango.App.WikipediaSearch.Data;
using PelroVik.Mango.Collections;
using PelroVik.Mango.Utilities.IO;
using Xunit;

namespace PelroVik.Mango.Tests
{
    public class CacheRulesTests
    {
        private static readonly Language English = new Language("English", "en", "Special:Random");
        private static readonly Language German = new Language("Deutsch", "de", "Spezial:Zuf%C3%A4llige_Seite");

        /// <summary>
        /// Settings.History and Settings.Favorites are static, so without this reset entries from
        /// one test would leak into the next.
        /// </summary>
        public CacheRulesTests()
        {
            Settings.History = new ObservableList<Article>();
            Settings.Favorites = new ObservableList<Article>();
        }

        [Fact]
        public void LookupMatchesKeywordOrAlternativeKeywordInTheSameLanguageIgnoringCase()
        {
            Article tower = new Article("Eiffel Tower", English, ArticleType.History);
            tower.AlternativeKeywords.Add("Tour Eiffel");
            Settings.History.Add(tower);
            Article paris = new Article("Paris", English, ArticleType.Favorite);
            Settings.Favorites.Add(paris);

            // Lookup ignores case and also matches alternative keywords. It needs the same
            // language and the whole keyword, so a prefix such as "Eiffel" does not match.
            Assert.Same(tower, CacheManager.GetArticleFromHistory("EIFFEL TOWER", English));
            Assert.Same(tower, CacheManager.GetArticleFromHistory("tour eiffel", English));
            Assert.Null(CacheManager.GetArticleFromHistory("Eiffel Tower", German));
            Assert.Null(CacheManager.GetArticleFromHistory("Eiffel", English));
            Assert.Same(paris, CacheManager.GetArticleFromFavorites("paris", English));
            Assert.Null(CacheManager.GetArticleFromFavorites("Eiffel Tower", English));
        }

        [Fact]
        public void AddingAnEntryAgainKeepsTheNewerHtmlInTheExistingFileAndDeletesTheOther()
        {
            // The newer entry's keyword differs only in case, so it counts as the same article as
            // the existing one.
            Article existing = Saved("Paris", ArticleType.History, DateTime.Now.AddHours(-1), "<p>old</p>");
            Settings.History.Add(existing);
            Article newer = Saved("PARIS", ArticleType.History, DateTime.Now, "<p>new</p>");
            newer.AlternativeKeywords.Add("Lutetia");
            string newerFile = newer.FilePath;

            // The existing entry is returned and kept as the single entry. It receives the newer
            // HTML in its own file and the newer alternative keywords, and the newer entry's file
            // is deleted.
            Assert.Same(existing, CacheManager.AddOrUpdateHistoryItem(newer));
            Assert.Single(Settings.History);
            Assert.Equal("<p>new</p>", IsolatedStorage.GetFile(existing.FilePath));
            Assert.False(Exists(newerFile));
            Assert.Equal(new string[] { "Lutetia" }, existing.AlternativeKeywords);

            // This entry is older than the stored one, so the stored HTML wins and only the older
            // entry's file is removed.
            Article older = Saved("Paris", ArticleType.History, DateTime.Now.AddHours(-2), "<p>older</p>");
            string olderFile = older.FilePath;
            CacheManager.AddOrUpdateHistoryItem(older);
            Assert.Equal("<p>new</p>", IsolatedStorage.GetFile(existing.FilePath));
            Assert.False(Exists(olderFile));

            // Opening an entry adds that same entry again: its file stays.
            CacheManager.AddOrUpdateHistoryItem(existing);
            // If the entry's file were treated as the duplicate's file here, it would be deleted.
            Assert.Equal("<p>new</p>", IsolatedStorage.GetFile(existing.FilePath));
        }

        [Fact]
        public void HistoryKeepsTheNewestFirstUpToMaxHistorySizeAndFavoritesSortByKeyword()
        {
            DateTime start = DateTime.Now;
            // There are six entries with rising access times, and only the five newest stay,
            // newest first, so "Article 0" drops out.
            for (int i = 0; i < 6; i++)
                CacheManager.AddOrUpdateHistoryItem(new Article(Guid.NewGuid(), "Article " + i, start.AddMinutes(i), English, ArticleType.History));
            Assert.Equal(new string[] { "Article 5", "Article 4", "Article 3", "Article 2", "Article 1" }, Settings.History.Select(article => article.Keyword));

            // The favorites are added out of order but end up sorted by keyword.
            foreach (string keyword in new string[] { "Zürich", "Eifel", "Paris" })
                CacheManager.AddOrUpdateFavoriteItem(new Article(keyword, English, ArticleType.Favorite));
            Assert.Equal(new string[] { "Eifel", "Paris", "Zürich" }, Settings.Favorites.Select(article => article.Keyword));
        }

        [Fact]
        public void ArticleFilesLieInTheirListsFolderUnderTheirIdOnce()
        {
            Article history = Saved("Paris", ArticleType.History, DateTime.Now, "<p>Paris</p>");
            // An article's file is named after its Id and sits in the folder of its list type.
            Assert.Equal(Path.Combine("History", history.Id + ".html"), history.FilePath);

            // Copying gives the favorite its own Id and file under Favorite, with the same HTML as
            // the source.
            Article favorite = CacheManager.CopyHistoryToFavorite(history);
            Assert.Equal(Path.Combine("Favorite", favorite.Id + ".html"), favorite.FilePath);
            Assert.Equal("<p>Paris</p>", IsolatedStorage.GetFile(favorite.FilePath));
            Article copy = CacheManager.CopyFavoriteToHistory(favorite);
            Assert.Equal(Path.Combine("History", copy.Id + ".html"), copy.FilePath);

            // Changing the type after the first save does not move the file, so its path is fixed
            // once it has been set.
            favorite.ArticleType = ArticleType.History;
            favorite.SaveFile();
            Assert.Equal(Path.Combine("Favorite", favorite.Id + ".html"), favorite.FilePath);
        }

        /// <summary>
        /// Creates an entry with a fresh Id and the given access time, then writes its HTML so it
        /// has a file on disk.
        /// </summary>
        private static Article Saved(string keyword, ArticleType articleType, DateTime accessed, string html)
        {
            Article article = new Article(Guid.NewGuid(), keyword, accessed, English, articleType);
            article.Html = html;
            article.SaveFile();
            return article;
        }

        /// <summary>
        /// Asks isolated storage directly rather than going through the app, so a file deleted by
        /// CacheManager is really gone.
        /// </summary>
        private static bool Exists(string filePath)
        {
            using (System.IO.IsolatedStorage.IsolatedStorageFile store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                return store.FileExists(filePath);
        }
    }
}
