/*
 * Tests how the app keeps articles: the history limit and offline reopening, favorites limits in
 * trial, deleting and clearing in paid mode, offline behaviour, the trial search limit, state kept
 * across a restart, and the image setting. Search opens an article and returns to the main page.
 * AssertList compares the whole shown list, and Files reads the stored article files straight from
 * isolated storage. The two message constants are the texts shown when trial mode refuses an
 * action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using Xunit;

namespace PelroVik.Mango.Tests
{
    public class KeepingTests
    {
        private const string NotAvailable = "MessageText: This feature is not available in this version.";
        private const string LimitedAvailable = "MessageText: This feature is currently available as a limited feature to trial users only.";

        [Fact]
        public void HistoryKeepsTheLastFiveSearchesNewestFirstAndOpensThemFromThePhone()
        {
            Phone phone = new Phone();
            // Five searches fill the history; the sixth, run after switching the primary language,
            // pushes out the oldest, "Eifel".
            foreach (string keyword in new string[] { "Eifel", "Eiffel Tower", "Gustave Eiffel", "Paris", "Zürich" })
                Search(phone, keyword);
            phone.Do("appbar 0");
            // In the resulting list this entry shows up as Deutsch, which the German keyword of
            // the next search relies on.
            phone.Do("select PrimaryLanguageListPicker 7");
            phone.Do("back");
            Search(phone, "Eiffelturm");
            phone.Do("tap HistoryPivotItem");
            AssertList(phone, "Eiffelturm - Deutsch", "Zürich - English", "Paris - English", "Gustave Eiffel - English", "Eiffel Tower - English");

            // Offline, opening a history entry can only use its stored file.
            phone.Do("offline");
            phone.Do("select HistoryListBox 3");
            Assert.Contains("Gustave Eiffel (1832–1923) was a French civil engineer.", phone.Screen);
            phone.Do("back");
            // In trial both deleting a single entry and clearing the list (appbar 1) are refused
            // as not available.
            phone.Do("hold HistoryListBox 0 delete");
            Assert.Contains(NotAvailable, phone.Screen);
            phone.Do("tap Cancel");
            phone.Do("appbar 1");
            Assert.Contains(NotAvailable, phone.Screen);
        }

        [Fact]
        public void FavoritesTakeThreeHistoryEntriesInTrialSortedByTitleAndOpenFromThePhone()
        {
            Phone phone = new Phone();
            foreach (string keyword in new string[] { "Paris", "Zürich", "Eifel" })
                Search(phone, keyword);
            phone.Do("tap HistoryPivotItem");
            // History shows newest first, so indices 0 to 2 are Eifel, Zürich and Paris. Trial
            // accepts all three as favorites.
            for (int i = 0; i < 3; i++)
            {
                Assert.Contains("MessageText: Favorite added", phone.Do("hold HistoryListBox " + i + " add to favorites"));
                phone.Do("tap OK");
            }
            // A fourth favorite goes over the trial limit and shows the limited-feature message.
            phone.Do("hold HistoryListBox 0 add to favorites");
            Assert.Contains(LimitedAvailable, phone.Screen);
            phone.Do("tap Cancel");
            phone.Do("tap FavoritesPivotItem");
            AssertList(phone, "Eifel - English", "Paris - English", "Zürich - English");

            phone.Do("offline");
            phone.Do("select FavoritesListBox 2");
            Assert.Contains("where the river Limmat leaves the lake", phone.Screen);
            phone.Do("back");
            // A second offline open of the same favorite also succeeds, from the same stored copy.
            Assert.Contains("where the river Limmat leaves the lake", phone.Do("select FavoritesListBox 2"));
            phone.Do("back");
            phone.Do("hold FavoritesListBox 0 delete");
            Assert.Contains(NotAvailable, phone.Screen);
            phone.Do("tap Cancel");
            phone.Do("appbar 1");
            Assert.Contains(NotAvailable, phone.Screen);
        }

        [Fact]
        public void PaidDeleteAndClearRemoveEntriesWithTheirFiles()
        {
            Phone phone = new Phone(paid: true);
            Search(phone, "Paris");
            Search(phone, "Zürich");
            phone.Do("tap HistoryPivotItem");
            phone.Do("hold HistoryListBox 0 add to favorites");
            phone.Do("tap OK");
            phone.Do("hold HistoryListBox 1 add to favorites");
            phone.Do("tap OK");

            // Entry 0 is Zürich, the newest. Deleting it also removes its file, so only the Paris
            // file remains.
            phone.Do("hold HistoryListBox 0 delete");
            phone.Do("tap OK");
            AssertList(phone, "Paris - English");
            Assert.Contains("capital and largest city of France", Assert.Single(Files("History")));
            phone.Do("appbar 1");
            phone.Do("tap OK");
            AssertList(phone);
            // Clearing deletes the History folder itself, which Files reports as null rather than
            // an empty array.
            Assert.Null(Files("History"));

            phone.Do("tap FavoritesPivotItem");
            // Favorites are sorted by title, so entry 0 is Paris. The favorite files survived the
            // history clear, because each list keeps its own copies.
            phone.Do("hold FavoritesListBox 0 delete");
            phone.Do("tap OK");
            AssertList(phone, "Zürich - English");
            Assert.Contains("river Limmat", Assert.Single(Files("Favorite")));
            phone.Do("appbar 1");
            phone.Do("tap OK");
            AssertList(phone);
            Assert.Null(Files("Favorite"));
        }

        [Fact]
        public void OfflineOpensCachedArticlesWithoutImagesAndNoOthers()
        {
            Phone phone = new Phone();
            // Online the article shows image placeholders. The search text is still "Eiffel
            // Tower", so Enter searches it again offline.
            Assert.Contains("[image]", Search(phone, "Eiffel Tower"));
            phone.Do("offline");
            phone.Do("key SearchTextBox Enter");
            Assert.Contains("on the Champ de Mars in Paris", phone.Screen);
            // The stored copy is shown without images.
            Assert.DoesNotContain("[image]", phone.Screen);
            phone.Do("back");
            phone.Do("type SearchTextBox Paris");
            phone.Do("key SearchTextBox Enter");
            // Paris was never searched, so offline it has no copy and the no-internet page is
            // shown.
            Assert.Contains("== NoInternetPage", phone.Screen);
        }

        [Fact]
        public void TrialAsksToBuyAtTheSixteenthSearchOrRandomArticle()
        {
            Phone phone = new Phone();
            Search(phone, "Paris");
            // The first search plus these 14 make 15 allowed searches; the 16th must ask to buy.
            for (int i = 1; i < 15; i++)
            {
                Assert.Contains("== ResultPage", phone.Do("key SearchTextBox Enter"));
                phone.Do("back");
            }
            phone.Do("key SearchTextBox Enter");
            Assert.Contains(LimitedAvailable, phone.Screen);
            phone.Do("tap Cancel");
            // A random article (menu 0) counts against the same limit and is refused too, and OK
            // opens the store page.
            phone.Do("menu 0");
            Assert.Contains(LimitedAvailable, phone.Screen);
            phone.Do("tap OK");
            Assert.Contains("phone opens store: this app's page", phone.Screen);
        }

        [Fact]
        public void RestartKeepsHistoryKeywordAndLanguages()
        {
            Phone phone = new Phone(paid: true);
            Search(phone, "Paris");
            // Searching Paris again and following the link adds Eiffel Tower to the history as
            // well.
            phone.Do("key SearchTextBox Enter");
            phone.Do("link /wiki/Eiffel_Tower");
            phone.WaitFor("on the Champ de Mars in Paris");
            phone.Do("back");
            phone.Do("doubletap header");
            phone.Do("quit");

            // The new phone keeps isolated storage, so everything it shows here was saved before
            // quit.
            phone = new Phone(keepStorage: true);
            Assert.Contains("[Español]", phone.Screen);
            Assert.Contains("SearchTextBox: \"Paris\"", phone.Screen);
            phone.Do("appbar 0");
            Assert.Contains("Secondary Language: English", phone.Screen);
            phone.Do("back");
            phone.Do("tap HistoryPivotItem");
            AssertList(phone, "Eiffel Tower - English", "Paris - English");
            phone.Do("offline");
            phone.Do("hold HistoryListBox 0 open");
            Assert.Contains("on the Champ de Mars in Paris", phone.Screen);
            // An article opened from history has both Previous and Next disabled.
            Assert.Contains("2 Previous (disabled) | 3 Next (disabled)", phone.Screen);
            phone.Do("back");
            phone.Do("hold HistoryListBox 1 open");
            Assert.Contains("capital and largest city of France", phone.Screen);
        }

        [Fact]
        public void ArticlesComeWithoutImagesOnceTheSettingIsOff()
        {
            Phone phone = new Phone();
            phone.Do("appbar 0");
            // With images switched off in settings, a fresh article has no image placeholders.
            phone.Do("tap DownloadImagesCheckBox");
            phone.Do("back");
            Assert.DoesNotContain("[image]", Search(phone, "Eiffel Tower"));
        }

        /// <summary>
        /// Searches the keyword, waits for its article and goes back; returns the article's screen.
        /// </summary>
        private static string Search(Phone phone, string keyword)
        {
            string screen = phone.Open(keyword);
            phone.Do("back");
            return screen;
        }

        /// <summary>
        /// The shown list holds exactly these entries, in this order.
        /// </summary>
        private static void AssertList(Phone phone, params string[] entries)
        {
            // Each expected line is six spaces, the index, a space and the entry, ending with the
            // platform newline. With no entries, the list name must be followed directly by
            // AppBar.
            string lines = string.Empty;
            for (int i = 0; i < entries.Length; i++)
                lines += "      " + i + " " + entries[i] + Environment.NewLine;
            // Regex.Escape keeps characters in titles from acting as pattern syntax, and matching
            // up to AppBar rules out extra entries.
            Assert.Matches("ListBox \\w+" + Environment.NewLine + Regex.Escape(lines) + "AppBar", phone.Screen);
        }

        /// <summary>
        /// The contents of the files in this isolated storage folder, or null when there is no such folder.
        /// </summary>
        private static string[] Files(string folder)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Returning null for a missing folder is how a cleared list is told apart from an
                // empty folder.
                if (!store.DirectoryExists(folder))
                    return null;
                List<string> contents = new List<string>();
                // The names come back without the folder, so it is added again when each file is
                // opened.
                foreach (string name in store.GetFileNames(folder + "/*"))
                {
                    using (StreamReader reader = new StreamReader(store.OpenFile(folder + "/" + name, FileMode.Open, FileAccess.Read)))
                        contents.Add(reader.ReadToEnd());
                }
                return contents.ToArray();
            }
        }
    }
}
