/*
 * Drives the whole app through a scripted Phone, in which Do sends one text command and returns
 * the screen, WaitFor blocks until a text shows up and Screen holds the latest text. Together the
 * tests check search suggestions, opening articles, history, random pages, contents, links,
 * favorites, sharing and the scroll bar. Several tests stop the shared Wiki.Server to force the
 * app onto its stored copies. Each of those restarts the server on its old port in a finally
 * block, so later tests still find it.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using PelroVik.Mango.App.WikipediaSearch;
using PelroVik.Mango.App.WikipediaSearch.Data;
using Xunit;

namespace PelroVik.Mango.Tests
{
    public class ArticleTests
    {
        [Fact]
        public void SuggestionsListTheTitlesThatBeginWithTheText()
        {
            Phone phone = new Phone();
            phone.Do("type SearchTextBox eif");
            phone.WaitFor("1 Eiffel Tower");

            // The expected text runs from the list's name through to AppBar, so it pins the list
            // to exactly these two entries in this order, not merely to entries that contain them.
            Assert.Contains("SearchSuggestionListBox\n      0 Eifel\n      1 Eiffel Tower\nAppBar", phone.Screen);
            phone.Do("type SearchTextBox paris");
            phone.WaitFor("1 Paris, Texas");
            Assert.Contains("SearchSuggestionListBox\n      0 Paris\n      1 Paris, Texas\nAppBar", phone.Screen);
            // Typing with no text removes the suggestion list from the screen altogether.
            Assert.DoesNotContain("SearchSuggestionListBox", phone.Do("type SearchTextBox"));
        }

        [Fact]
        public void SearchOpensTheArticleKeepsItInHistoryAndOpensItAgainFromThePhone()
        {
            Phone phone = new Phone();
            phone.Do("type SearchTextBox eif");
            phone.WaitFor("1 Eiffel Tower");
            // The screen returned right after the selection still shows both progress messages,
            // which proves the word is validated before the page is fetched.
            string opening = phone.Do("select SearchSuggestionListBox 1");
            Assert.Contains("Validating the word", opening);
            Assert.Contains("Loading the page from Internet", opening);
            // The Paris link only appears once the page has been rendered, so waiting for it means
            // the article has fully loaded.
            phone.WaitFor("link /wiki/Paris \"Paris\"");
            Assert.Contains("The Eiffel Tower is a wrought-iron lattice tower", phone.Screen);
            phone.Do("back");
            phone.Do("tap HistoryPivotItem");
            Assert.Contains("0 Eiffel Tower - English", phone.Screen);

            phone.Do("tap SearchPivotItem");
            // The port is saved so that the finally block can bring the server back on the same
            // port.
            int port = Wiki.Server.Port;
            Wiki.Server.Stop();
            try
            {
                // With the server down, the article can only come from the copy kept in history,
                // so this shows that a repeated search is served from storage.
                Assert.Contains("The Eiffel Tower is a wrought-iron lattice tower", phone.Do("tap SearchButton"));
            }
            finally
            {
                Wiki.Server.Start(port);
            }
        }

        [Fact]
        public void SearchShowsNotFoundForAnUnknownTitleAndAnErrorWithoutWikipedia()
        {
            Phone phone = new Phone();
            phone.Do("type SearchTextBox Atlantis");
            // The Enter key starts a search just as the search button does; the unknown title
            // should end on the not-found message.
            phone.Do("key SearchTextBox Enter");
            phone.WaitFor("Article not found.");

            phone.Do("back");
            phone.Do("type SearchTextBox Paris");
            int port = Wiki.Server.Port;
            Wiki.Server.Stop();
            try
            {
                phone.Do("tap SearchButton");
                // This is the network failure path: with the server down and no stored copy of
                // Paris, the search should end on the error message.
                phone.WaitFor("An error occurred while loading the article.");
            }
            finally
            {
                Wiki.Server.Start(port);
            }
        }

        [Fact]
        public void TitlesWithAnAmpersandOrASlashOpenAndSoOnAPhoneSetToTurkish()
        {
            // The space becomes an underscore and the slash is kept as a path separator, on the
            // mobile host of the language's code.
            Assert.Equal("http://en.m.wikipedia.org/wiki/Paris/Archive_1", Wikipedia.GetArticleUrl("Paris/Archive 1", new Language("English", "en", "Special:Random")).ToString());

            Phone phone = new Phone();
            // The title holds an ampersand and an accented letter, so it must be escaped correctly
            // to reach the page.
            Assert.Contains("is a French winery in Épernay", phone.Open("Moët & Chandon"));
            phone.Do("back");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under Turkish culture, culture-sensitive casing maps 'i' to a dotted capital I, so
            // this open only works if title handling does not depend on the current culture. The
            // finally block restores the culture, because it is shared state of the thread.
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                Assert.Contains("capital and largest city of France", phone.Open("Paris"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RandomOpensAStoredArticleOfThePrimaryLanguage()
        {
            Phone phone = new Phone();
            phone.Do("menu 0");
            // The random page may be any stored test article, so the test only waits for the
            // browser block to start.
            phone.WaitFor("WebBrowser:\n  ");

            // The alternation lists every article the test server can return, and the captured
            // title is then looked for at the top of the history.
            Match title = Regex.Match(phone.Screen, @"WebBrowser:\n  (Eifel|Eiffel Tower|Gustave Eiffel|Moët & Chandon|Paris|Paris, Texas|Zürich)\n");
            Assert.True(title.Success, phone.Screen);
            phone.Do("back");
            Assert.Contains("0 " + title.Groups[1].Value + " - English", phone.Do("tap HistoryPivotItem"));
        }

        [Fact]
        public void ContentsJumpToASectionOrToTheArticleInAnotherLanguage()
        {
            Phone phone = new Phone();
            phone.Open("Eiffel Tower");
            phone.Do("appbar 1");

            // Subsections are shown indented under their parent section, and the article's own
            // title is entry 0.
            Assert.Contains("SectionsListBox\n    0 Eiffel Tower\n    1 History\n    2    Construction\n    3    Height\n    4 Visiting\n", phone.Screen);
            Assert.Contains("LanguagesListBox\n    0 Deutsch\n", phone.Screen);
            // Selecting a section scrolls the browser to that header's name rather than loading a
            // new page.
            Assert.Contains("WebBrowser runs scrollToHeader('Construction')", phone.Do("select SectionsListBox 2"));
            phone.Do("appbar 1");
            // Back first closes the open contents panel and leaves the result page showing,
            // instead of leaving the page.
            Assert.DoesNotContain("SectionsListBox", phone.Do("back"));
            Assert.Contains("== ResultPage", phone.Screen);
            phone.Do("appbar 1");
            // Picking an entry in the language list loads the same article in that language.
            phone.Do("select LanguagesListBox 0");
            phone.WaitFor("Der Eiffelturm ist ein Turm");
        }

        [Fact]
        public void LinksOpenArticlesGoBackAndForwardAndRefreshWhenPaid()
        {
            // Following links and refreshing need the paid mode; the trial test further down
            // checks the refusals.
            Phone phone = new Phone(paid: true);
            phone.Open("Eiffel Tower");
            phone.Do("link /wiki/Paris");
            phone.WaitFor("Paris is the capital");
            // In this script appbar 2 acts as Previous and appbar 3 as Next.
            Assert.Contains("Eiffel Tower is a wrought-iron", phone.Do("appbar 2"));
            // An absolute link to the Wikipedia host with a percent-encoded title opens inside the
            // app, just as a relative link does.
            phone.Do("link http://en.m.wikipedia.org/wiki/Z%C3%BCrich");
            phone.WaitFor("Zürich is the largest city");
            Assert.Contains("Eiffel Tower is a wrought-iron", phone.Do("appbar 2"));
            Assert.Contains("Zürich is the largest city", phone.Do("appbar 3"));
            // After going forward to the newest page, Next is disabled.
            Assert.Contains("3 Next (disabled)", phone.Screen);

            phone.Do("menu 0");
            // Refresh scrolls the browser back to the top and then reloads the current page, which
            // is still Zürich.
            phone.WaitFor("WebBrowser runs scrollToY('0')");
            Assert.Contains("Zürich is the largest city", phone.WaitFor("Menu: 0 Refresh"));
            // A link to any other host asks first and only hands the address to the phone's
            // browser after OK.
            phone.Do("link http://www.example.org/tower");
            Assert.Contains("MessageText: Open External Page", phone.Screen);
            Assert.Contains("phone opens browser: http://www.example.org/tower", phone.Do("tap OkButton"));
        }

        [Fact]
        public void LinksAndRefreshAskToBuyInTrial()
        {
            Phone phone = new Phone();
            phone.Open("Eiffel Tower");

            // In trial a link shows the limited-feature message, and OK sends the user to the
            // store while the article stays on screen.
            Assert.Contains("This feature is currently available as a limited feature", phone.Do("link /wiki/Paris"));
            Assert.Contains("phone opens store: this app's page", phone.Do("tap OkButton"));
            Assert.Contains("Eiffel Tower is a wrought-iron", phone.Screen);
            // Refresh, which is menu 0 on this page, is refused the same way in trial.
            Assert.Contains("This feature is currently available as a limited feature", phone.Do("menu 0"));
        }

        [Fact]
        public void FavoriteIsAddedThenUpdated()
        {
            Phone phone = new Phone();
            phone.Open("Paris");

            Assert.Contains("MessageText: Favorite added", phone.Do("appbar 0"));
            phone.Do("tap OkButton");
            // Saving the same article a second time updates the existing favorite rather than
            // adding another one.
            Assert.Contains("MessageText: Favorite updated", phone.Do("appbar 0"));
        }

        [Fact]
        public void ShareOpensEmailTextMessageOrSocialNetworks()
        {
            Phone phone = new Phone();
            phone.Open("Paris");
            phone.Do("menu 1");

            Assert.Contains("EmailButton: Email\n", phone.Screen);
            Assert.Contains("SmsButton: Text message\n", phone.Screen);
            Assert.Contains("SocialMediaButton: Social networks\n", phone.Screen);
            // Each share target gets the title, a newline, the article URL and another newline,
            // escaped here as it appears on the screen.
            Assert.Contains("phone opens email: subject \"Wikipedia: Paris\", body \"Paris\\nhttp://en.m.wikipedia.org/wiki/Paris\\n", phone.Do("tap EmailButton"));
            phone.Do("menu 1");
            Assert.Contains("phone opens text message: body \"Paris\\nhttp://en.m.wikipedia.org/wiki/Paris\\n", phone.Do("tap SmsButton"));
            phone.Do("menu 1");
            Assert.Contains("phone opens social networks: status \"Paris\\nhttp://en.m.wikipedia.org/wiki/Paris\\n", phone.Do("tap SocialMediaButton"));
        }

        [Fact]
        public void ScrollBarFollowsThePageAndRotationAsksForItsSize()
        {
            Phone phone = new Phone();
            phone.Open("Paris");

            Assert.Contains("VerticalScrollBar: height 72.8, top 0", phone.Do("notify pageHeight: 9720"));
            // A y position of 4860 is half of the 9720 page height, so only the thumb's top moves
            // while its height stays 72.8.
            Assert.Contains("VerticalScrollBar: height 72.8, top 345.8", phone.Do("notify yPos: 4860"));
            phone.Do("rotate");
            // Rotating makes the app ask the page again for its height and then its position, in
            // that order.
            phone.WaitFor("WebBrowser runs getPageHeight()\nWebBrowser runs getYPosition()");
        }
    }
}
