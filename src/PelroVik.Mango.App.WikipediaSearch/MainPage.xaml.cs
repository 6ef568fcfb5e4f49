/*
 * Runs the main pivot page of a Wikipedia search app: a search pivot with live suggestions, plus
 * history and favorites lists of saved articles. Each keystroke stores the text in
 * Settings.SearchKeyword and, when the text changed, asks App.Wikipedia for suggestions. The
 * completion event stores them in a static field and queues UpdateSearchSuggestions on the UI
 * dispatcher. Every route to ResultPage first nulls Settings.CurrentArticle, PreviousArticles and
 * NextArticles, then passes a Mode in the query string; without a network and without a cached
 * copy it goes to NoInternetPage instead. Confirmations go through MessageBoxNoBeep with a command
 * name, and the one ButtonClicked handler switches on that name, so each name given to Show needs
 * a matching case to have any effect.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using PelroVik.Mango.App.WikipediaSearch.Data;
using PelroVik.Mango.App.WikipediaSearch.Resources;
using PelroVik.Mango.Controls;
using PelroVik.Mango.Utilities.IO;
using MessageBoxResult = PelroVik.Mango.Controls.MessageBoxResult;

namespace PelroVik.Mango.App.WikipediaSearch
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the latest suggestion list. It is written by the completion handler and read by
        /// UpdateSearchSuggestions on the UI thread. It is static, so it is shared by every
        /// MainPage instance.
        /// </summary>
        private static List<string> _searchSuggestions;

        /// <summary>
        /// Set by OnNavigatedTo and cleared by the next LayoutUpdated, so LoadPage is queued once
        /// per navigation and only after the page has been laid out.
        /// </summary>
        private bool _onNavigatedToCalled;

        // Constructor
        public MainPage()
        {
            InitializeComponent();

            // Application bar entries are addressed by index, so the XAML order must stay: button
            // 0 is Settings, button 1 is Clear, menu item 0 is Random and menu item 1 is About.
            ApplicationBarIconButton settingsApplicationBarIconButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
            settingsApplicationBarIconButton.Text = AppResources.Settings;
            
            ApplicationBarIconButton clearApplicationBarIconButton = (ApplicationBarIconButton)ApplicationBar.Buttons[1];
            clearApplicationBarIconButton.Text = AppResources.Clear;

            ApplicationBarMenuItem randomApplicationBarMenuItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
            randomApplicationBarMenuItem.Text = AppResources.Random;

            ApplicationBarMenuItem aboutApplicationBarMenuItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[1];
            aboutApplicationBarMenuItem.Text = AppResources.About;
            
            // Both handlers act on this instance's controls. They are attached here in the
            // constructor and not in OnNavigatedTo.
            App.Wikipedia.RetrieveSearchSuggestionsFinished += Wikipedia_RetrieveSearchSuggestionsFinished;
            MessageBoxNoBeep.ButtonClicked += MessageBoxNoBeep_ButtonClicked;

            // Restores the last keyword and the primary language shown as the search pivot header,
            // and binds the two lists straight to the Settings collections.
            SearchTextBox.Text = Settings.SearchKeyword;
            SearchPivotItem.Header = Settings.PrimarySearchLanguage.Name;
            HistoryListBox.DataContext = Settings.History;
            FavoritesListBox.DataContext = Settings.Favorites;
        }

        /// <summary>
        /// LayoutUpdated fires on every layout pass. The flag limits the work to the first pass
        /// after a navigation, and BeginInvoke runs LoadPage later on the dispatcher instead of
        /// inside the layout callback.
        /// </summary>
        private void PhoneApplicationPage_LayoutUpdated(object sender, EventArgs e)
        {
            if (this._onNavigatedToCalled == true)
            {
                // The flag is cleared before queuing, so later layout passes, including ones
                // caused by LoadPage itself, do not queue it again.
                this._onNavigatedToCalled = false;
                
                Dispatcher.BeginInvoke(() =>
                {
                    LoadPage();
                });
            }
        }

        /// <summary>
        /// Only records that a navigation happened; the rendering waits for layout.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this._onNavigatedToCalled = true;
        }

        private void Wikipedia_RetrieveSearchSuggestionsFinished(List<string> searchSuggestions)
        {
			// This may run off the UI thread, so the list is only stored here and the controls are
			// updated through the dispatcher.
			_searchSuggestions = searchSuggestions;

            Deployment.Current.Dispatcher.BeginInvoke(UpdateSearchSuggestions);
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            StartSearch();
        }

        private void SearchSuggestionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 below raises this event again with no selected item;
            // this check makes that second call do nothing.
            if (SearchSuggestionListBox.SelectedItem != null)
            {
                SearchTextBox.Text = SearchSuggestionListBox.SelectedItem.ToString();
                Settings.SearchKeyword = SearchTextBox.Text;
                SearchSuggestionListBox.Visibility = Visibility.Collapsed;

                // The tips text shows only while the user has made at most five searches.
                if (Settings.NumberOfSearches <= 5)
                {
                    TipsTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    TipsTextBlock.Visibility = Visibility.Collapsed;
                }
                
                // The reset lets the same suggestion be chosen again later.
                SearchSuggestionListBox.SelectedIndex = -1;

                StartSearch();
            }
        }

        private void SearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // The comparison is made before the stored keyword is overwritten. Keys that leave the
            // text unchanged, such as Enter, then send no suggestion request.
            bool keywordChanged = Settings.SearchKeyword != SearchTextBox.Text;
            Settings.SearchKeyword = SearchTextBox.Text;
            // Searching is enabled only when the text has something other than whitespace.
            SearchButton.IsEnabled = SearchTextBox.Text.Trim() != string.Empty;

            if (Settings.NumberOfSearches <= 5 && SearchTextBox.Text.Trim() == string.Empty)
            {
                TipsTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                TipsTextBlock.Visibility = Visibility.Collapsed;
            }

            if (e.Key == Key.Enter && !string.IsNullOrEmpty(SearchTextBox.Text))
            {
                StartSearch();
            }

            // When the text is non-empty and changed, the method returns after the request and
            // leaves the list's visibility to UpdateSearchSuggestions. Empty or unchanged text
            // falls through and collapses the list; for example, after Enter the list hides.
            if (!string.IsNullOrEmpty(SearchTextBox.Text))
            {
                if (keywordChanged)
                {
					// The trimmed text is sent in the primary language, capped at
					// MAX_SEARCH_SUGGESTION_SIZE; the result comes back through
					// Wikipedia_RetrieveSearchSuggestionsFinished.
					App.Wikipedia.RetrieveSearchSuggestions(SearchTextBox.Text.Trim(), Settings.PrimarySearchLanguage, Settings.MAX_SEARCH_SUGGESTION_SIZE);
                    return;
                }    
            }

            SearchSuggestionListBox.Visibility = Visibility.Collapsed;
        }

        private void RandomApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            // A random article has no cached copy, so without a connection this always goes to
            // NoInternetPage.
            if (NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.None)
            {
                NavigationService.Navigate(new Uri("/Pages/NoInternetPage.xaml", UriKind.Relative));
            }
            else if (Settings.IsTrial)
            {
                // Trial users are blocked once the counter reaches the trial maximum; with a
                // maximum of 10, the eleventh attempt at count 10 shows the purchase prompt.
                if (Settings.NumberOfSearches >= Settings.MaxNumberOfTrialSearches)
                {
                    MessageBoxNoBeep.Show(AppResources.LimitedTrialVersion, AppResources.FeatureLimitedAvailable, MessageBoxButtons.OKCancel, "OpenMarketplace");
                }
                else
                {
                    OpenRandom();
                }
            }
            else
            {
                // Equality, not >=, so the review prompt appears at exactly one count. With a
                // value of 20 the prompt shows at 20. OK raises the count to 21 and it never shows
                // again; Cancel runs OpenRandom, which also raises it.
                if (Settings.NumberOfSearches == Settings.NumberOfSearchesForReview)
                {
                    MessageBoxNoBeep.Show(AppResources.SubmitAReview, AppResources.GiveReviewQuestion, MessageBoxButtons.OKCancel, "OpenReviewFromRandom");
                }
                else
                {
                    OpenRandom();
                }
            }
        }

        private void MessageBoxNoBeep_ButtonClicked(MessageBoxResult buttonClicked, string commandName, object returnArgument)
        {
            // A null name becomes empty so the switch matches no case. Names with no case here,
            // such as "Favorite", do nothing.
            switch (commandName ?? string.Empty)
            {
                case "OpenMarketplace":
                    // OK opens the app's Marketplace page; Cancel simply closes the prompt.
                    if (buttonClicked == MessageBoxResult.OK)
                    {
                        MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                        marketplaceDetailTask.Show();
                    }
                    break;
                case "OpenReviewFromSearch":
                    if (buttonClicked == MessageBoxResult.OK)
                    {
                        // Raising the counter moves it past NumberOfSearchesForReview so the
                        // prompt does not return. The interrupted search is not run on this path.
                        Settings.NumberOfSearches++;

                        MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
                        marketplaceReviewTask.Show();
                    }
                    else
                    {
                        // Cancel carries on with the search that the prompt interrupted.
                        OpenSearch();
                    }
                    break;
                case "OpenReviewFromRandom":
                    if (buttonClicked == MessageBoxResult.OK)
                    {
                        Settings.NumberOfSearches++;

                        MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
                        marketplaceReviewTask.Show();
                    }
                    else
                    {
                        // Cancel carries on with the random article that the prompt interrupted.
                        OpenRandom();
                    }
                    break;
                // Nothing on this page issues this command, yet returnArgument must be the
                // keyword string passed to the prompt.
                case "OpenReviewFromHtmlContent":
                    if (buttonClicked == MessageBoxResult.OK)
                    {
                        Settings.NumberOfSearches++;

                        MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
                        marketplaceReviewTask.Show();
                    }
                    else
                    {
                        OpenArticleDirectly((string)returnArgument);
                    }
                    break;
                case "ClearHistory":
                    if (buttonClicked == MessageBoxResult.OK)
                    {
                        // The in-memory list is emptied first. OnCollectionChanged then refreshes
                        // the bound ListBox, and the stored files are deleted before their
                        // directory is removed.
                        Settings.History.Clear();
                        Settings.History.OnCollectionChanged();
                        IsolatedStorage.DeleteAllFiles("History");
                        IsolatedStorage.DeleteDirectory("History");

                        // The list is now empty, so Clear (button 1) is disabled until
                        // RenderCurrentPivot enables it again.
                        ApplicationBarIconButton clearApplicationBarIconButton = (ApplicationBarIconButton)ApplicationBar.Buttons[1];
                        clearApplicationBarIconButton.IsEnabled = false;
                    }
                    break;
                case "ClearFavorites":
                    if (buttonClicked == MessageBoxResult.OK)
                    {
                        Settings.Favorites.Clear();
                        Settings.Favorites.OnCollectionChanged();
                        // Favorites are stored under the "Favorite" directory, singular, unlike
                        // "History".
                        IsolatedStorage.DeleteAllFiles("Favorite");
                        IsolatedStorage.DeleteDirectory("Favorite");

                        ApplicationBarIconButton clearApplicationBarIconButton = (ApplicationBarIconButton)ApplicationBar.Buttons[1];
                        clearApplicationBarIconButton.IsEnabled = false;
                    }
                    break;
                case "DeleteFavoriteItem":
                    if (buttonClicked == MessageBoxResult.OK)
                    {
                        // returnArgument is the Article that DeleteFavoriteMenuItem_Click passed
                        // to Show, so the exact object shown in the prompt is removed.
                        Article article = returnArgument as Article;

                        // The stored file is deleted first, then the entry is removed from the
                        // bound collection and the list is refreshed.
                        article.DeleteFile();
                        Settings.Favorites.Remove(article);
                        Settings.Favorites.OnCollectionChanged();
                    }
                    break;
                case "DeleteHistoryItem":
                    if (buttonClicked == MessageBoxResult.OK)
                    {
                        // returnArgument is the Article that DeleteHistoryMenuItem_Click passed to
                        // Show.
                        Article article = returnArgument as Article;
                        
                        article.DeleteFile();
                        Settings.History.Remove(article);
                        Settings.History.OnCollectionChanged();
                    }
                    break;
            }
        }

        private void SearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text makes the first keystroke replace the previous keyword.
            SearchTextBox.SelectAll();
        }

        private void GestureListener_DoubleTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // A double tap swaps languages only on the search pivot, only on a TextBlock whose
            // text equals the primary language name ignoring case, and only above the pivot item's
            // top edge, where the header sits.
            if (MainPivot.SelectedItem.Equals(SearchPivotItem) &&
                e.OriginalSource is TextBlock &&
                ((TextBlock)e.OriginalSource).Text.ToUpper().Equals(Settings.PrimarySearchLanguage.Name.ToUpper()))
            {
                // A negative Y relative to SearchPivotItem means the tap landed in the header.
                // This tells it apart from a content TextBlock that happens to hold the same text.
                if (e.GetPosition(SearchPivotItem).Y < 0)
                {
                    SwitchLanguage();
                }
            }
        }

        private void FavoritesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FavoritesListBox.SelectedItem != null)
            {
                Guid articleId = ((Article)FavoritesListBox.SelectedItem).Id;
                // Reset so the same item can be tapped again after returning from the article;
                // the event this raises has no item and is ignored.
                FavoritesListBox.SelectedIndex = -1;
                OpenFavorite(articleId);
            }
        }

        private void HistoryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (HistoryListBox.SelectedItem != null)
            {
                Guid articleId = ((Article)HistoryListBox.SelectedItem).Id;
                // Reset for the same reason as in FavoritesListBox_SelectionChanged.
                HistoryListBox.SelectedIndex = -1;
                OpenHistory(articleId);
            }
        }

        private void DeleteFavoriteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Trial users cannot delete; they get the purchase prompt instead.
            if (Settings.IsTrial)
            {
                MessageBoxNoBeep.Show(AppResources.LimitedTrialVersion, AppResources.FeatureNotAvailable, MessageBoxButtons.OKCancel, "OpenMarketplace");
            }
            else
            {
                // CommandParameter carries the article Id as text. The Guid constructor throws if
                // that text is not a valid Guid.
                Guid articleId = new Guid(((MenuItem)sender).CommandParameter.ToString());
                Article article = CacheManager.GetArticleFromFavorites(articleId);
                // The article travels as returnArgument, so the "DeleteFavoriteItem" case acts on
                // this object without a second lookup.
                MessageBoxNoBeep.Show(AppResources.Delete, string.Format(AppResources.DeleteAreYouSure, article.Keyword), MessageBoxButtons.OKCancel, "DeleteFavoriteItem", article);
            }
        }

        private void DeleteHistoryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.IsTrial)
            {
                MessageBoxNoBeep.Show(AppResources.LimitedTrialVersion, AppResources.FeatureNotAvailable, MessageBoxButtons.OKCancel, "OpenMarketplace");
            }
            else
            {
                // Same flow as deleting a favorite, but against the history collection.
                Guid articleId = new Guid(((MenuItem)sender).CommandParameter.ToString());
                Article article = CacheManager.GetArticleFromHistory(articleId);
                MessageBoxNoBeep.Show(AppResources.Delete, string.Format(AppResources.DeleteAreYouSure, article.Keyword), MessageBoxButtons.OKCancel, "DeleteHistoryItem", article);
            }
        }

        private void OpenFavoriteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same path as tapping the list item; the Id comes from CommandParameter.
            Guid articleId = new Guid(((MenuItem)sender).CommandParameter.ToString());
            OpenFavorite(articleId);
        }

        private void OpenHistoryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Guid articleId = new Guid(((MenuItem)sender).CommandParameter.ToString());
            OpenHistory(articleId);
        }
        
        private void AddToFavoritesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Trial users may hold at most three favorites, so at a count of 3 the purchase prompt
            // appears instead.
            if (Settings.IsTrial && Settings.Favorites.Count >= 3)
            {
                MessageBoxNoBeep.Show(AppResources.LimitedTrialVersion, AppResources.FeatureLimitedAvailable, MessageBoxButtons.OKCancel, "OpenMarketplace");
            }
            else
            {
                Guid articleId = new Guid(((MenuItem)sender).CommandParameter.ToString());
                // The menu item belongs to the history list, so the article is looked up in
                // history before being copied. The "Favorite" command has no case in the handler,
                // so OK only closes the prompt.
                Article article = CacheManager.GetArticleFromHistory(articleId);

                CacheManager.CopyHistoryToFavorite(article);

                MessageBoxNoBeep.Show(AppResources.AddFavorite, AppResources.FavoriteAdded, MessageBoxButtons.OK, "Favorite");
            }
        }
        
        private void MainPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Called on every pivot change and once after each navigation through LoadPage.
            RenderCurrentPivot();
        }
        
        private void UpdateSearchSuggestions()
        {
            // This runs after an asynchronous request. If the box was emptied in the meantime, the
            // list is hidden and the tips are restored instead of showing suggestions for old
            // text.
            if (!string.IsNullOrEmpty(SearchTextBox.Text.Trim()))
            {
                SearchSuggestionListBox.ItemsSource = _searchSuggestions;
                SearchSuggestionListBox.Visibility = Visibility.Visible;
                TipsTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                SearchSuggestionListBox.Visibility = Visibility.Collapsed;
                if (Settings.NumberOfSearches <= 5)
                {
                    TipsTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    TipsTextBlock.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void StartSearch()
        {
            // A case-insensitive match against the shown suggestions adopts the suggestion's
            // spelling; typed "paris" becomes "Paris" if listed. Only the first match is used.
            for (int i = 0; i < SearchSuggestionListBox.Items.Count; i++)
            {
                if (string.Compare(SearchSuggestionListBox.Items[i].ToString(), SearchTextBox.Text, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    SearchTextBox.Text = SearchSuggestionListBox.Items[i].ToString();
                    Settings.SearchKeyword = SearchTextBox.Text;
                    break;
                }
            }

            // Cached copies are matched by keyword and primary language. Either one lets the
            // search go ahead without a connection.
            Article favoriteArticle = CacheManager.GetArticleFromFavorites(Settings.SearchKeyword, Settings.PrimarySearchLanguage);
            Article historyArticle = CacheManager.GetArticleFromHistory(Settings.SearchKeyword, Settings.PrimarySearchLanguage);

            // Goes to NoInternetPage only when there is no connection and neither cache has the
            // keyword; a cached article still passes through the trial and review checks.
            if (NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.None &&
                favoriteArticle == null &&
                historyArticle == null)
            {
                NavigationService.Navigate(new Uri("/Pages/NoInternetPage.xaml", UriKind.Relative));
            }
            else if (Settings.IsTrial)
            {
                // Same trial limit and review-count logic as RandomApplicationBarMenuItem_Click,
                // with "OpenReviewFromSearch" so that Cancel resumes a search.
                if (Settings.NumberOfSearches >= Settings.MaxNumberOfTrialSearches)
                {
                    MessageBoxNoBeep.Show(AppResources.LimitedTrialVersion, AppResources.FeatureLimitedAvailable, MessageBoxButtons.OKCancel, "OpenMarketplace");
                }
                else
                {
                    OpenSearch();
                }
            }
            else
            {
                if (Settings.NumberOfSearches == Settings.NumberOfSearchesForReview)
                {
                    MessageBoxNoBeep.Show(AppResources.SubmitAReview, AppResources.GiveReviewQuestion, MessageBoxButtons.OKCancel, "OpenReviewFromSearch");
                }
                else
                {
                    OpenSearch();
                }
            }
        }

        private void OpenFavorite(Guid articleId)
        {
            // An empty Id does nothing.
            if (!articleId.Equals(Guid.Empty))
            {
                Article article = CacheManager.GetArticleFromFavorites(articleId);

                // Offline opening is allowed when the article exists in favorites. Opening a saved
                // article does not raise NumberOfSearches.
                if (NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.None &&
                    article == null)
                {
                    NavigationService.Navigate(new Uri("/Pages/NoInternetPage.xaml", UriKind.Relative));
                }
                else
                {
                    // The result page's navigation state is cleared, so it starts a fresh back and
                    // forward chain.
                    Settings.CurrentArticle = null;
                    Settings.PreviousArticles = null;
                    Settings.NextArticles = null;
                    // The mode and the article Id travel in the query string for ResultPage to
                    // read.
                    NavigationService.Navigate(new Uri(string.Format("{0}?Mode=favorite&ArticleId={1}", "/Pages/ResultPage.xaml", articleId.ToString()), UriKind.Relative));
                }
            }
        }

        private void OpenRandom()
        {
            // Random articles count toward NumberOfSearches, the same as keyword searches.
            Settings.NumberOfSearches++;
            Settings.CurrentArticle = null;
            Settings.PreviousArticles = null;
            Settings.NextArticles = null;
            NavigationService.Navigate(new Uri(string.Format("{0}?Mode=random", "/Pages/ResultPage.xaml"), UriKind.Relative));
        }

        private void OpenSearch()
        {
            // Nothing happens for an empty keyword, and the counter is left unchanged.
            if (Settings.SearchKeyword == string.Empty)
            {
                return;
            }

            Settings.NumberOfSearches++;
            Settings.CurrentArticle = null;
            Settings.PreviousArticles = null;
            Settings.NextArticles = null;
            NavigationService.Navigate(new Uri(string.Format("{0}?Mode=search", "/Pages/ResultPage.xaml"), UriKind.Relative));
        }
        
        private void OpenArticleDirectly(string keyword)
        {
            if (string.IsNullOrEmpty(keyword))
            {
                return;
            }

            Settings.NumberOfSearches++;
            Settings.CurrentArticle = null;
            Settings.PreviousArticles = null;
            Settings.NextArticles = null;
            // The keyword is URL-encoded into the query string; the result page decodes it.
            NavigationService.Navigate(new Uri(string.Format("{0}?Mode=open&Keyword={1}", "/Pages/ResultPage.xaml", System.Net.HttpUtility.UrlEncode(keyword)), UriKind.Relative));
        }

        private void OpenHistory(Guid articleId)
        {
            if (!articleId.Equals(Guid.Empty))
            {
                // Same as OpenFavorite, but against history and with Mode=history.
                Article article = CacheManager.GetArticleFromHistory(articleId);

                if (NetworkInterface.NetworkInterfaceType == Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType.None &&
                    article == null)
                {
                    NavigationService.Navigate(new Uri("/Pages/NoInternetPage.xaml", UriKind.Relative));
                }
                else
                {
                    Settings.CurrentArticle = null;
                    Settings.PreviousArticles = null;
                    Settings.NextArticles = null;
                    NavigationService.Navigate(new Uri(string.Format("{0}?Mode=history&ArticleId={1}", "/Pages/ResultPage.xaml", articleId.ToString()), UriKind.Relative));
                }
            }
        }
        
        private void SwitchLanguage()
        {
            // Primary and secondary languages swap, and the header is updated to the new primary
            // language.
            Language temp = Settings.PrimarySearchLanguage;
            Settings.PrimarySearchLanguage = Settings.SecondarySearchLanguage;
            Settings.SecondarySearchLanguage = temp;
            SearchPivotItem.Header = Settings.PrimarySearchLanguage.Name;
            
            // If suggestions are showing, they are fetched again in the new language, and the old
            // list stays up until the reply. Otherwise only the tips visibility is updated.
            if (SearchSuggestionListBox.Visibility == Visibility.Visible)
            {
                App.Wikipedia.RetrieveSearchSuggestions(SearchTextBox.Text.Trim(), Settings.PrimarySearchLanguage, Settings.MAX_SEARCH_SUGGESTION_SIZE);
            }
            else
            {
                SearchSuggestionListBox.Visibility = Visibility.Collapsed;
                if (Settings.NumberOfSearches <= 5)
                {
                    TipsTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    TipsTextBlock.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void RenderCurrentPivot()
        {
            // Clear starts out disabled. It is enabled only on the history or favorites pivot when
            // that list has items, so it stays off on the search pivot.
            ApplicationBarIconButton clearApplicationBarIconButton = (ApplicationBarIconButton)ApplicationBar.Buttons[1];
            clearApplicationBarIconButton.IsEnabled = false;

            if (MainPivot.SelectedItem.Equals(SearchPivotItem))
            {
                // Text and header are read again from Settings each time the search pivot is
                // shown.
                SearchTextBox.Text = Settings.SearchKeyword;
                SearchPivotItem.Header = Settings.PrimarySearchLanguage.Name;
                // Tips show only while there have been at most five searches and no suggestion
                // list is open.
                if (Settings.NumberOfSearches <= 5 && SearchSuggestionListBox.Visibility == Visibility.Collapsed)
                {
                    TipsTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    TipsTextBlock.Visibility = Visibility.Collapsed;
                }
                SearchButton.IsEnabled = SearchTextBox.Text.Trim() != string.Empty;

                // The text box receives focus last, so input goes there.
                SearchPivotItem.Focus();
                SearchTextBox.Focus();
            }
            else if (MainPivot.SelectedItem.Equals(HistoryPivotItem))
            {
                clearApplicationBarIconButton.IsEnabled = Settings.History.Count > 0;

                HistoryPivotItem.Focus();
            }
            else if (MainPivot.SelectedItem.Equals(FavoritesPivotItem))
            {
                clearApplicationBarIconButton.IsEnabled = Settings.Favorites.Count > 0;

                FavoritesPivotItem.Focus();
            }
        }
        
        private void LoadPage()
        {
            // Reached only from the queued call in PhoneApplicationPage_LayoutUpdated.
            RenderCurrentPivot();
        }

        private void AboutApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            // The About and Settings pages are opened without clearing the article state that
            // ResultPage uses.
            NavigationService.Navigate(new Uri("/Pages/AboutPage.xaml", UriKind.Relative));
        }
        
        private void SettingsApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/SettingsPage.xaml", UriKind.Relative));
        }

        private void ClearApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // Acts on the selected pivot. On the search pivot nothing happens, and
            // RenderCurrentPivot keeps the button disabled there.
            if (MainPivot.SelectedItem.Equals(HistoryPivotItem))
            {
                if (Settings.IsTrial)
                {
                    MessageBoxNoBeep.Show(AppResources.LimitedTrialVersion, AppResources.FeatureNotAvailable, MessageBoxButtons.OKCancel, "OpenMarketplace");
                }
                else
                {
                    MessageBoxNoBeep.Show(AppResources.Delete, AppResources.AreYouSureClearHistory, MessageBoxButtons.OKCancel, "ClearHistory");
                }
            }
            else if (MainPivot.SelectedItem.Equals(FavoritesPivotItem))
            {
                if (Settings.IsTrial)
                {
                    MessageBoxNoBeep.Show(AppResources.LimitedTrialVersion, AppResources.FeatureNotAvailable, MessageBoxButtons.OKCancel, "OpenMarketplace");
                }
                else
                {
                    MessageBoxNoBeep.Show(AppResources.Delete, AppResources.AreYouSureClearFavorites, MessageBoxButtons.OKCancel, "ClearFavorites");
                }
            }
        }
    }
}
