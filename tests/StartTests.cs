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
        public void SearchOpensTheArticleAndKeepsItInHistory()
        {
            Phone phone = new Phone();
            phone.Do("type SearchTextBox eif");
            phone.WaitFor("1 Eiffel Tower");
            phone.Do("select SearchSuggestionListBox 1");
            phone.WaitFor("link /wiki/Paris");
            phone.Do("back");
            phone.Do("tap HistoryPivotItem");
            Assert.Contains("0 Eiffel Tower - English", phone.Screen);
        }
    }
}
