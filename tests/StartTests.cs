/*
 * Drives the app through the Phone harness and checks the screen text for the launch pivot, the
 * settings page, the language swap, the about page, the offline random page and a restart after
 * quitting. Each test builds its own Phone, which wipes isolated storage unless told to keep it,
 * so no test sees another's saved settings; only the last test keeps storage on purpose, to check
 * that a swapped language survives a restart.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace PelroVik.Mango.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchShowsTheSearchPivotInThePrimaryLanguage()
        {
            Phone phone = new Phone();

            Assert.Contains("[English]  History  Favorites", phone.Screen);
            Assert.Contains("TipsTextBlock: Tip:", phone.Screen);
            Assert.Contains("SearchTextBox: \"\"", phone.Screen);
            Assert.Contains("AppBar: 0 Settings | 1 Clear (disabled)", phone.Screen);
            Assert.Contains("Menu: 0 Random | 1 About", phone.Screen);
        }

        [Fact]
        public void SettingsChangeThePrimaryLanguage()
        {
            Phone phone = new Phone();
            phone.Do("appbar 0");

            Assert.Contains("== SettingsPage", phone.Screen);
            Assert.Contains("DownloadImagesCheckBox: [x] Download Images", phone.Screen);
            Assert.Contains("PrimaryLanguageListPicker: Primary Language: English", phone.Screen);
            Assert.Contains("SecondaryLanguageListPicker: Secondary Language: Español", phone.Screen);
            // The picker's option index is read from the screen instead of being fixed: the regex
            // takes the digits before "Deutsch", so a line such as "3 Deutsch" gives "select
            // PrimaryLanguageListPicker 3".
            phone.Do("select PrimaryLanguageListPicker " + Regex.Match(phone.Screen, @"(\d+) Deutsch").Groups[1].Value);
            phone.Do("back");
            // The header is checked only after going back to the main page.
            Assert.Contains("[Deutsch]  History  Favorites", phone.Screen);
        }

        [Fact]
        public void DoubleTapOnTheHeaderSwapsPrimaryAndSecondaryLanguage()
        {
            Phone phone = new Phone();

            // Each double tap swaps the two languages, so a second tap restores the starting
            // order.
            Assert.Contains("[Español]  History", phone.Do("doubletap header"));
            Assert.Contains("[English]  History", phone.Do("doubletap header"));
        }

        [Fact]
        public void AboutShowsNameVersionAndChangeLogAndOpensTheStore()
        {
            Phone phone = new Phone();
            phone.Do("menu 1");

            Assert.Contains("== AboutPage", phone.Screen);
            Assert.Contains("NameAndVersionTextBlock: Wikipedia Search v1.4.0.0", phone.Screen);
            Assert.Contains("1.0.0.0 | 18 October, 2012 | Initial build.", phone.Screen);
            Assert.Contains("phone opens store: search \"PelroVik\"", phone.Do("tap More From PelroVik"));
            Assert.Contains("phone opens store: review of this app", phone.Do("tap Submit a Review"));
        }

        [Fact]
        public void RandomWithoutInternetShowsTheNoInternetPage()
        {
            Phone phone = new Phone();
            // Once offline, Random (menu item 0) must show the no-internet page.
            phone.Do("offline");

            Assert.Contains("PageTitle: No Internet connection", phone.Do("menu 0"));
        }

        [Fact]
        public void QuitClosesTheAppAndTheNextStartKeepsTheLanguage()
        {
            Phone phone = new Phone();
            phone.Do("doubletap header");

            Assert.Contains("the app has closed", phone.Do("quit"));
            // keepStorage skips the wipe, and a new load context gives fresh statics, so the
            // Spanish header can only come from what the first run saved.
            Phone restarted = new Phone(keepStorage: true);
            Assert.Contains("[Español]  History", restarted.Screen);
            // Swapping back shows English, so the saved secondary language came back too.
            Assert.Contains("[English]  History", restarted.Do("doubletap header"));
        }
    }
}
