/*
 * Shows a Wikipedia article in a WebBrowser control, taking it from the phone's history or
 * favorites cache or downloading it through App.Wikipedia. OnNavigatedTo only sets a flag, and the
 * next LayoutUpdated queues LoadPage. LoadPage picks a source from the Mode query string; keyword
 * validation and download results come back as App.Wikipedia events, whose handlers queue their UI
 * work through the dispatcher using the *Sync wrappers. Every path ends in
 * OpenArticleInBrowserControl, which stores the article in history, updates any matching favorite
 * and renders the HTML. Link taps pass through WebBrowser_Navigating, which in most cases cancels
 * them and opens the article in-app or asks about an external page. State is shared through
 * Settings.CurrentArticle and the PreviousArticles and NextArticles stacks.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Net.NetworkInformation;
using PelroVik.Mango.App.WikipediaSearch.Data;
using PelroVik.Mango.Controls;
using System.Windows.Threading;
using System.Threading;

#endregion

namespace PelroVik.Mango.App.WikipediaSearch.Pages
{
	public partial class ResultPage : PhoneApplicationPage
	{
		#region Declarations

		/// <summary>
		/// True while the current article came from history or favorites rather than a download;
		/// OpenArticleInBrowserControl strips images when this is set and there is no network.
		/// </summary>
		private bool _isLoadedFromCache;
		/// <summary>
		/// Set when the external-page prompt is answered; WebBrowser_Navigating cancels every
		/// navigation for 5 seconds after it. MinValue means nothing is suppressed at start.
		/// </summary>
		private DateTime _lastNavigatingTime = DateTime.MinValue;
		/// <summary>
		/// Set by OnNavigatedTo and cleared by the first LayoutUpdated after it, so LoadPage runs
		/// once per navigation to the page.
		/// </summary>
		private bool _onNavigatedToCalled;

		#endregion

		#region Constructors

		/// <summary>
		/// Button indexes must match the XAML order: 0 add favorite, 1 contents, 2 previous, 3
		/// next; menu item 0 is refresh and 1 is share. Other methods enable buttons 2 and 3 by the
		/// same indexes.
		/// </summary>
		public ResultPage()
		{
			InitializeComponent();

			((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = WikipediaSearch.Resources.AppResources.AddFavorite;
			((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Text = WikipediaSearch.Resources.AppResources.Contents;
			((ApplicationBarIconButton)ApplicationBar.Buttons[2]).Text = WikipediaSearch.Resources.AppResources.Previous;
			((ApplicationBarIconButton)ApplicationBar.Buttons[3]).Text = WikipediaSearch.Resources.AppResources.Next;
			((ApplicationBarMenuItem)ApplicationBar.MenuItems[0]).Text = WikipediaSearch.Resources.AppResources.Refresh;
			((ApplicationBarMenuItem)ApplicationBar.MenuItems[1]).Text = WikipediaSearch.Resources.AppResources.Share;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Unloaded removes exactly this set of handlers. A handler added here but not removed
		/// there would stay attached to App.Wikipedia after the page is gone and could fire again.
		/// </summary>
		private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
		{
			WebBrowser.LoadCompleted += WebBrowser_LoadCompleted;
			App.Wikipedia.ValidateKeywordFinished += Wikipedia_ValidateKeywordFinished;
			App.Wikipedia.RetrieveArticleFinished += Wikipedia_RetrieveArticleFinished;
			// Both failure events share one handler, which shows the error panel.
			App.Wikipedia.ValidateKeywordFailed += Wikipedia_DownloadFailed;
			App.Wikipedia.RetrieveArticleFailed += Wikipedia_DownloadFailed;
			MessageBoxNoBeep.ButtonClicked += MessageBoxNoBeep_ButtonClicked;
			ShareBox.ButtonClicked += ShareBox_ButtonClicked;
		}

		/// <summary>
		/// Each branch does nothing when there is no current article, and any exception from
		/// building or launching a task is swallowed.
		/// </summary>
		private void ShareBox_ButtonClicked(ShareBoxResult buttonClicked)
		{
			switch (buttonClicked)
			{
				case ShareBoxResult.Email:
					try
					{
						if (Settings.CurrentArticle != null)
						{
							var emailTask = new EmailComposeTask();
							// Gives a body such as "Keyword", a line break, the URL, a blank line
							// and then the footer text.
							emailTask.Body = string.Format("{0}\r\n{1}\r\n\r\n{2}", Settings.CurrentArticle.Keyword, Settings.CurrentArticle.Url, WikipediaSearch.Resources.AppResources.EmailFooterText);
							emailTask.Subject = string.Format("{0}: {1}", WikipediaSearch.Resources.AppResources.Wikipedia, Settings.CurrentArticle.Keyword);
							emailTask.Show();
						}
					}
					catch
					{
					}
					break;
				case ShareBoxResult.Sms:
					try
					{
						if (Settings.CurrentArticle != null)
						{
							var messageTask = new SmsComposeTask();
							messageTask.Body = string.Format("{0}\r\n{1}\r\n\r\n{2}", Settings.CurrentArticle.Keyword, Settings.CurrentArticle.Url, WikipediaSearch.Resources.AppResources.SmsFooterText);
							messageTask.Show();
						}
					}
					catch
					{
					}
					break;
				case ShareBoxResult.SocialMedia:
					try
					{
						if (Settings.CurrentArticle != null)
						{
							var messageTask = new ShareStatusTask();
							// The social status reuses the SMS footer text.
							messageTask.Status = string.Format("{0}\r\n{1}\r\n\r\n{2}", Settings.CurrentArticle.Keyword, Settings.CurrentArticle.Url, WikipediaSearch.Resources.AppResources.SmsFooterText);
							messageTask.Show();
						}
					}
					catch
					{
					}
					break;
			}
		}

		private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
		{
			WebBrowser.LoadCompleted -= WebBrowser_LoadCompleted;
			App.Wikipedia.ValidateKeywordFinished -= Wikipedia_ValidateKeywordFinished;
			App.Wikipedia.RetrieveArticleFinished -= Wikipedia_RetrieveArticleFinished;
			App.Wikipedia.ValidateKeywordFailed -= Wikipedia_DownloadFailed;
			App.Wikipedia.RetrieveArticleFailed -= Wikipedia_DownloadFailed;
			MessageBoxNoBeep.ButtonClicked -= MessageBoxNoBeep_ButtonClicked;
			ShareBox.ButtonClicked -= ShareBox_ButtonClicked;
		}

		/// <summary>
		/// LayoutUpdated fires repeatedly. Clearing the flag before queueing means LoadPage is
		/// queued only once, and BeginInvoke runs it after the current layout pass.
		/// </summary>
		private void PhoneApplicationPage_LayoutUpdated(object sender, EventArgs e)
		{
			// navigate to the page only when page has loaded.
			if (_onNavigatedToCalled)
			{
				_onNavigatedToCalled = false;
				Dispatcher.BeginInvoke(() => { LoadPage(); });
			}
		}

		/// <summary>
		/// Loading waits for LayoutUpdated. Coming back to this page sets the flag again, and
		/// LoadPage then reopens the existing current article.
		/// </summary>
		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			_onNavigatedToCalled = true;
		}

		/// <summary>
		/// commandName is the string given to MessageBoxNoBeep.Show. Null is turned into empty so
		/// the switch matches no case.
		/// </summary>
		private void MessageBoxNoBeep_ButtonClicked(PelroVik.Mango.Controls.MessageBoxResult buttonClicked, string commandName, object returnArgument)
		{
			if (commandName == null)
				commandName = string.Empty;

			switch (commandName)
			{
				// Sent by the trial-limit prompts; OK opens the marketplace detail task.
				case "OpenMarketplace":
					if (buttonClicked == PelroVik.Mango.Controls.MessageBoxResult.OK)
					{
						var marketplaceDetailTask = new MarketplaceDetailTask();
						marketplaceDetailTask.Show();
					}
					break;
				// Informational confirmation only; nothing follows.
				case "Favorite":
					break;
				// returnArgument is the Uri passed to Show in WebBrowser_Navigating. The timestamp
				// is set whatever the answer, so navigations in the next 5 seconds are cancelled.
				case "ExternalPage":
					if (buttonClicked == PelroVik.Mango.Controls.MessageBoxResult.OK)
					{
						var webBrowserTask = new WebBrowserTask();
						webBrowserTask.Uri = returnArgument as Uri;
						webBrowserTask.Show();
					}
					_lastNavigatingTime = DateTime.Now;
					break;
			}
		}

		/// <summary>
		/// The downloaded article replaces the current one but keeps its alternative keywords, for
		/// example the search word added by Wikipedia_ValidateKeywordFinished. A matching favorite
		/// gets the fresh HTML. UI work is queued through the dispatcher, so it does not depend on
		/// the thread raising the event.
		/// </summary>
		private void Wikipedia_RetrieveArticleFinished(Article article)
		{
			// Falls back to an empty list when there is no current article, such as after a random
			// article request.
			var currentAlternativeKeywords = Settings.CurrentArticle != null ? Settings.CurrentArticle.AlternativeKeywords : new List<string>();

			Settings.CurrentArticle = article;
			Settings.CurrentArticle.AlternativeKeywords = currentAlternativeKeywords;
			Settings.CurrentArticle.SaveFile();

			var favorite = CacheManager.GetArticleFromFavorites(Settings.CurrentArticle.Keyword, Settings.CurrentArticle.Language);
			if (favorite != null)
			{
				favorite.Html = article.Html;
				favorite.SaveFile();
			}

			// Both actions are queued on the same dispatcher and run in this order: status text
			// first, then rendering.
			SetLoadStatusToOpeningArticleSync();
			Action action = OpenArticleInBrowserControl;
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}

		private void Wikipedia_DownloadFailed(string message)
		{
			OpenErrorOccurredSync();
		}

		/// <summary>
		/// An empty result means no such article. A cached copy under the primary search language
		/// is preferred, and history wins over favorites; a favorite is copied into history only
		/// when history has none. The typed search word is kept as an alternative keyword when it
		/// differs ignoring case. For example, search "pari" validated as "Paris" adds "pari";
		/// "paris" adds nothing.
		/// </summary>
		private void Wikipedia_ValidateKeywordFinished(string validatedKeyword)
		{
			if (string.IsNullOrEmpty(validatedKeyword))
			{
				OpenArticleNotFoundSync();
				return;
			}

			var article = CacheManager.GetArticleFromHistory(validatedKeyword, Settings.PrimarySearchLanguage);
			var favorite = CacheManager.GetArticleFromFavorites(validatedKeyword, Settings.PrimarySearchLanguage);

			if (article != null || favorite != null)
			{
				Settings.CurrentArticle = (favorite != null && article == null) ? CacheManager.CopyFavoriteToHistory(favorite) : article;
				if (string.Compare(validatedKeyword, Settings.SearchKeyword, StringComparison.InvariantCultureIgnoreCase) != 0 && !Settings.CurrentArticle.AlternativeKeywords.Contains(Settings.SearchKeyword))
				{
					Settings.CurrentArticle.AlternativeKeywords.Add(Settings.SearchKeyword);
				}

				SetLoadStatusToLoadingFromPhoneSync();
				_isLoadedFromCache = true;
				OpenArticleInBrowserControlSync();
			}
			else
			{
				Settings.CurrentArticle = new Article(validatedKeyword, Settings.PrimarySearchLanguage, ArticleType.History);
				// OpenArticleInBrowserControl later stamps Accessed with the current time.
				Settings.CurrentArticle.Accessed = DateTime.MinValue;
				if (string.Compare(validatedKeyword, Settings.SearchKeyword, StringComparison.InvariantCultureIgnoreCase) != 0)
				{
					Settings.CurrentArticle.AlternativeKeywords.Add(Settings.SearchKeyword);
				}

				SetLoadStatusToLoadingFromInternetSync();
				// Queued, so the "loading from internet" status text set just above is applied
				// first.
				StartDownloadingPageSync();
			}
		}

		/// <summary>
		/// Runs after NavigateToString finishes. The first two steps are skipped while a prompt is
		/// showing. Resetting SelectedIndex to -1 makes the SelectionChanged handlers return early
		/// instead of acting on the rebinding. The saved YPosition is then restored through the
		/// page script.
		/// </summary>
		private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
		{
			// do the following actions only if the message box is not shown.
			if (MessageBoxNoBeep.Visibility == System.Windows.Visibility.Visible)
				return;

			LoadingProgressPanel.Visibility = Visibility.Collapsed;
			LoadingProgressBar.Visibility = Visibility.Collapsed;

			// fill the section list box
			SectionsListBox.SelectedIndex = -1;
			LanguagesListBox.SelectedIndex = -1;
			SectionsListBox.ItemsSource = Settings.CurrentArticle.TableOfContents;
			LanguagesListBox.ItemsSource = Settings.CurrentArticle.ArticleLanguages;

			ScrollToY(Settings.CurrentArticle.YPosition);
		}

		/// <summary>
		/// Trial users may keep at most 3 favorites: with 3 or more the trial prompt appears
		/// instead. Existence is checked before copying so the message can say "updated" rather
		/// than "added".
		/// </summary>
		private void AddFavoriteIconButton_Click(object sender, EventArgs e)
		{
			if (Settings.IsTrial && Settings.Favorites.Count >= 3)
			{
				MessageBoxNoBeep.Show(WikipediaSearch.Resources.AppResources.LimitedTrialVersion,
					WikipediaSearch.Resources.AppResources.FeatureLimitedAvailable,
					MessageBoxButtons.OKCancel, "OpenMarketplace");
				return;
			}

			var alreadyAdded = (CacheManager.GetArticleFromFavorites(Settings.CurrentArticle.Keyword, Settings.CurrentArticle.Language) != null);
			var favorite = CacheManager.CopyHistoryToFavorite(Settings.CurrentArticle);
			if (alreadyAdded)
				MessageBoxNoBeep.Show(WikipediaSearch.Resources.AppResources.AddFavorite, WikipediaSearch.Resources.AppResources.FavoriteUpdated, MessageBoxButtons.OK, "Favorite");
			else
				MessageBoxNoBeep.Show(WikipediaSearch.Resources.AppResources.AddFavorite, WikipediaSearch.Resources.AppResources.FavoriteAdded, MessageBoxButtons.OK, "Favorite");
		}

		/// <summary>
		/// Unavailable in trial mode. With no network it goes to NoInternetPage; otherwise it shows
		/// download progress, hides the app bar and downloads the current article again.
		/// </summary>
		private void RefreshMenuItem_Click(object sender, EventArgs e)
		{
			if (Settings.IsTrial)
			{
				MessageBoxNoBeep.Show(WikipediaSearch.Resources.AppResources.LimitedTrialVersion,
					WikipediaSearch.Resources.AppResources.FeatureLimitedAvailable,
					MessageBoxButtons.OKCancel, "OpenMarketplace");
				return;
			}

			if (NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.None)
			{
				NavigationService.Navigate(new Uri("/Pages/NoInternetPage.xaml", UriKind.Relative));
				return;
			}

			ProgressPanel.Visibility = Visibility.Visible;
			DownloadingProgressBar.Visibility = Visibility.Visible;
			LoadingProgressPanel.Visibility = Visibility.Collapsed;
			LoadingProgressBar.Visibility = Visibility.Collapsed;
			ApplicationBar.IsVisible = false;
			StartDownloadingPage();
		}

		/// <summary>
		/// The app bar stays hidden until a section is chosen or Back closes the panel.
		/// </summary>
		private void ContentsIconButton_Click(object sender, EventArgs e)
		{
			ApplicationBar.IsVisible = false;
			JumpToPanel.Visibility = Visibility.Visible;
			SectionsListBox.SelectedIndex = -1;
			LanguagesListBox.SelectedIndex = -1;
			SectionsListBox.ItemsSource = Settings.CurrentArticle.TableOfContents;
			LanguagesListBox.ItemsSource = Settings.CurrentArticle.ArticleLanguages;
		}

		/// <summary>
		/// The two lists work as stacks. For example, Previous [A,B], current C and Next [] become
		/// Previous [A], current B and Next [C]. An empty stack only disables the button;
		/// OpenArticleInBrowserControl recomputes both buttons from the stack counts.
		/// </summary>
		private void PreviousIconButton_Click(object sender, EventArgs e)
		{
			if (Settings.PreviousArticles != null && Settings.PreviousArticles.Count > 0)
			{
				Settings.NextArticles.Add(Settings.CurrentArticle);
				Settings.CurrentArticle = Settings.PreviousArticles[Settings.PreviousArticles.Count - 1];
				Settings.PreviousArticles.RemoveAt(Settings.PreviousArticles.Count - 1);
				OpenArticleInBrowserControlSync();
			}
			else
			{
				((ApplicationBarIconButton)ApplicationBar.Buttons[2]).IsEnabled = false;
			}
		}

		/// <summary>
		/// Mirror of PreviousIconButton_Click: the current article goes onto Previous and the last
		/// item of Next becomes current.
		/// </summary>
		private void NextIconButton_Click(object sender, EventArgs e)
		{
			if (Settings.NextArticles != null && Settings.NextArticles.Count > 0)
			{
				Settings.PreviousArticles.Add(Settings.CurrentArticle);
				Settings.CurrentArticle = Settings.NextArticles[Settings.NextArticles.Count - 1];
				Settings.NextArticles.RemoveAt(Settings.NextArticles.Count - 1);
				OpenArticleInBrowserControlSync();
			}
			else
			{
				((ApplicationBarIconButton)ApplicationBar.Buttons[3]).IsEnabled = false;
			}
		}

		/// <summary>
		/// Any exception from showing the share box is swallowed.
		/// </summary>
		private void ShareMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				ShareBox.Show();
			}
			catch
			{
			}
		}

		/// <summary>
		/// In trial mode every navigation is cancelled and the upgrade prompt shown. Otherwise
		/// links in the "about:/wiki/Title" form open in the current article's language. Links to a
		/// "xx.m.wikipedia.org/wiki/Title" address take the language from the subdomain. Anything
		/// else is offered as an external page.
		/// </summary>
		private void WebBrowser_Navigating(object sender, NavigatingEventArgs e)
		{
			if (Settings.IsTrial)
			{
				MessageBoxNoBeep.Show(WikipediaSearch.Resources.AppResources.LimitedTrialVersion,
					WikipediaSearch.Resources.AppResources.FeatureLimitedAvailable,
					MessageBoxButtons.OKCancel, "OpenMarketplace");
				e.Cancel = true;
				return;
			}

			var url = e.Uri.ToString();
			var isWikiPage = url.StartsWith("about:/wiki/", StringComparison.InvariantCultureIgnoreCase);
			var isMobilePage = url.ToLower().Contains(".m.wikipedia.org/wiki/");
			// Navigations starting with "about:blank#" and anything within 5 seconds of answering
			// the external-page prompt are cancelled.
			if (url.StartsWith("about:blank#") || _lastNavigatingTime.AddSeconds(5) > DateTime.Now)
			{
				e.Cancel = true;
				return;
			}

			if (isWikiPage || isMobilePage)
			{
				var keyword = string.Empty;
				Language language = null;
				if (isWikiPage)
				{
					// For example, "about:/wiki/New_York%20City" becomes "New_York%20City", then
					// "New_York City", then "New York City".
					keyword = url.Replace("about:/wiki/", string.Empty);
					keyword = System.Net.HttpUtility.UrlDecode(keyword);
					keyword = keyword.Replace("_", " ");
					language = Settings.CurrentArticle.Language;
				}
				if (isMobilePage)
				{
					keyword = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);
					keyword = System.Net.HttpUtility.UrlDecode(keyword);
					keyword = keyword.Replace("_", " ");

					var match = System.Text.RegularExpressions.Regex.Match(e.Uri.ToString(), @"//(.*?)\.m\.wikipedia\.org", System.Text.RegularExpressions.RegexOptions.Compiled);
					var languageCode = match.Groups[1].Value;
					language = Helpers.GetSearchLanguageByCode(languageCode);
					if (language == null)
					{
						if (languageCode.Equals(Settings.CurrentArticle.Language.LanguageCode)) 
						{
							language = Settings.CurrentArticle.Language;
						}
						else
						{
							// An unknown code is used as both name and code, matching the (name,
							// code, ...) argument order used in LanguagesListBox_SelectionChanged.
							language = new Language(languageCode, languageCode, string.Empty);
						}
					}
				}

				var history = CacheManager.GetArticleFromHistory(keyword, language);
				var favorite = CacheManager.GetArticleFromFavorites(keyword, language);
				// Offline with no cached copy: this returns before the stacks are touched and
				// without setting e.Cancel.
				if (NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.None && history == null && favorite == null)
				{
					NavigationService.Navigate(new Uri("/Pages/NoInternetPage.xaml", UriKind.Relative));
					return;
				}

				// Like a browser, following a link pushes the current article and clears the
				// forward stack.
				Settings.PreviousArticles.Add(Settings.CurrentArticle);
				Settings.NextArticles.Clear();
				// False only when nothing is cached and keyword and language are both present, so
				// a new history article is created and downloaded.
				if (!LoadArticle(keyword, language))
				{
					_isLoadedFromCache = false;
					SetLoadStatusToLoadingFromInternetSync();
					Settings.CurrentArticle = new Article(keyword, language, ArticleType.History);
					ProgressPanel.Visibility = Visibility.Visible;
					DownloadingProgressBar.Visibility = Visibility.Visible;
					LoadingProgressPanel.Visibility = Visibility.Collapsed;
					LoadingProgressBar.Visibility = Visibility.Collapsed;
					ApplicationBar.IsVisible = false;
					StartDownloadingPage();
				}
			}
			else
			{
				MessageBoxNoBeep.Show(WikipediaSearch.Resources.AppResources.ExternalPage, WikipediaSearch.Resources.AppResources.OpenExternalPage,
					MessageBoxButtons.OKCancel, "ExternalPage", e.Uri);
			}
			// The browser itself never follows the link; the content always comes from
			// NavigateToString.
			e.Cancel = true;
		}

		/// <summary>
		/// Back closes the jump panel instead of leaving the page while the panel is open.
		/// </summary>
		private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (JumpToPanel.Visibility == Visibility.Visible)
			{
				JumpToPanel.Visibility = Visibility.Collapsed;
				ApplicationBar.IsVisible = true;
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Negative indexes come from the resets done when the lists are rebound. Scrolling goes
		/// through the page script's scrollToHeader with the section anchor, and script errors are
		/// ignored.
		/// </summary>
		private void SectionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (SectionsListBox.SelectedIndex < 0)
				return;

			JumpToPanel.Visibility = Visibility.Collapsed;
			ApplicationBar.IsVisible = true;
			var section = SectionsListBox.SelectedItem as Section;
			if (section != null)
			{
				try
				{
					WebBrowser.InvokeScript("scrollToHeader", new string[] { section.Anchor });
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Opens the same article under its title in the chosen language, from cache when possible,
		/// otherwise by download. The current article is pushed onto the back stack first.
		/// </summary>
		private void LanguagesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (LanguagesListBox.SelectedIndex < 0)
				return;

			var articleLanguage = LanguagesListBox.SelectedItem as ArticleLanguage;
			if (articleLanguage != null)
			{
				Settings.PreviousArticles.Add(Settings.CurrentArticle);
				Settings.NextArticles.Clear();
				JumpToPanel.Visibility = Visibility.Collapsed;

				var language = new Language(articleLanguage.LanguageName, articleLanguage.LanguageCode, string.Empty);
				if (!LoadArticle(articleLanguage.ArticleTitle, language))
				{
					Settings.CurrentArticle = new Article(articleLanguage.ArticleTitle, language, ArticleType.History);
					SetLoadStatusToLoadingFromInternetSync();
					ProgressPanel.Visibility = Visibility.Visible;
					DownloadingProgressBar.Visibility = Visibility.Visible;
					LoadingProgressPanel.Visibility = Visibility.Collapsed;
					LoadingProgressBar.Visibility = Visibility.Collapsed;
					StartDownloadingPage();
				}
			}
		}

		/// <summary>
		/// The page script reports lines such as "pageHeight: 4860" or "yPos: 350". The values are
		/// stored on the current article, so YPosition can be restored on reopening. Parse failures
		/// are swallowed.
		/// </summary>
		private void WebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
		{
			// track the Y position of the document if the user control the scroll bar
			try
			{
				var line = e.Value;
				if (line.Trim().StartsWith("pageHeight:"))
				{
					Settings.CurrentArticle.PageHeight = Convert.ToInt32(line.Replace("pageHeight: ", string.Empty));
					ResizeScrollBar();
				}
				else if (line.Trim().StartsWith("yPos:"))
				{
					Settings.CurrentArticle.YPosition = Convert.ToInt32(line.Replace("yPos: ", string.Empty));
					SetScrollbarPosition();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// A background thread waits before asking for the new dimensions. The answers arrive later
		/// through WebBrowser_ScriptNotify, which resizes and repositions the scrollbar.
		/// </summary>
		private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
		{
			var wait = new ThreadStart(GetWebBrowserDimensionsSync);
			var thread = new Thread(wait);
			thread.Start();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Each plain SetLoadStatus/Open method changes controls and must run on the UI thread. Its
		/// *Sync partner queues it with Deployment.Current.Dispatcher.BeginInvoke, so it can be
		/// called from any thread. It runs later, in queue order.
		/// </summary>
		private void SetLoadStatusToValidatingKeyword()
		{
			ProgressTextBlock.Text = WikipediaSearch.Resources.AppResources.ValidatingWord;
		}

		private void SetLoadStatusToValidatingKeywordSync()
		{
			Action action = SetLoadStatusToValidatingKeyword;
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}

		private void SetLoadStatusToLoadingFromInternet()
		{
			ProgressTextBlock.Text = WikipediaSearch.Resources.AppResources.LoadingFromInternet;
		}

		private void SetLoadStatusToLoadingFromInternetSync()
		{
			Action action = SetLoadStatusToLoadingFromInternet;
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}

		private void SetLoadStatusToLoadingFromPhone()
		{
			ProgressTextBlock.Text = WikipediaSearch.Resources.AppResources.LoadingFromPhone;
		}

		private void SetLoadStatusToLoadingFromPhoneSync()
		{
			Action action = SetLoadStatusToLoadingFromPhone;
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}

		private void SetLoadStatusToOpeningArticle()
		{
			ProgressTextBlock.Text = WikipediaSearch.Resources.AppResources.OpeningArticle;
		}

		private void SetLoadStatusToOpeningArticleSync()
		{
			Action action = SetLoadStatusToOpeningArticle;
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}

		/// <summary>
		/// Unlike OpenErrorOccurred, this leaves the app bar visibility unchanged.
		/// </summary>
		private void OpenArticleNotFound()
		{
			NotFoundPanel.Visibility = Visibility.Visible;
			ErrorPanel.Visibility = Visibility.Collapsed;
			ProgressPanel.Visibility = Visibility.Collapsed;
			DownloadingProgressBar.Visibility = Visibility.Collapsed;
			LoadingProgressPanel.Visibility = Visibility.Collapsed;
			LoadingProgressBar.Visibility = Visibility.Collapsed;
		}

		private void OpenArticleNotFoundSync()
		{
			Action action = OpenArticleNotFound;
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}

		private void OpenErrorOccurred()
		{
			ErrorPanel.Visibility = Visibility.Visible;
			NotFoundPanel.Visibility = Visibility.Collapsed;
			ProgressPanel.Visibility = Visibility.Collapsed;
			DownloadingProgressBar.Visibility = Visibility.Collapsed;
			LoadingProgressPanel.Visibility = Visibility.Collapsed;
			LoadingProgressBar.Visibility = Visibility.Collapsed;
			ApplicationBar.IsVisible = false;
		}

		private void OpenErrorOccurredSync()
		{
			Action action = OpenErrorOccurred;
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}

		/// <summary>
		/// An empty keyword shows the not-found panel. Otherwise the result arrives through
		/// RetrieveArticleFinished, which calls OpenArticleInBrowserControl again with the HTML
		/// filled in, or through RetrieveArticleFailed.
		/// </summary>
		private void StartDownloadingPage()
		{
			if (!string.IsNullOrEmpty(Settings.CurrentArticle.Keyword))
			{
				SetLoadStatusToLoadingFromInternetSync();
				_isLoadedFromCache = false;
				App.Wikipedia.RetrieveArticle(Settings.CurrentArticle.Keyword, Settings.CurrentArticle.Language);
			}
			else
			{
				OpenArticleNotFoundSync();
			}
		}

		private void StartDownloadingPageSync()
		{
			Action action = StartDownloadingPage;
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}

		/// <summary>
		/// Central display step; it must run on the UI thread. It sets Previous/Next from the stack
		/// counts and stamps Accessed. It keeps the object returned by AddOrUpdateHistoryItem as
		/// the current article and copies its alternative keywords to any matching favorite. Empty
		/// HTML triggers a download. Otherwise images may be stripped, the scrollbar is positioned
		/// and the HTML rendered. The loading indicator stays up until WebBrowser_LoadCompleted
		/// hides it. Exceptions are swallowed.
		/// </summary>
		private void OpenArticleInBrowserControl()
		{
			SetLoadStatusToOpeningArticleSync();
			((ApplicationBarIconButton)ApplicationBar.Buttons[2]).IsEnabled = (Settings.PreviousArticles != null && Settings.PreviousArticles.Count > 0);
			((ApplicationBarIconButton)ApplicationBar.Buttons[3]).IsEnabled = (Settings.NextArticles != null && Settings.NextArticles.Count > 0);
			Settings.CurrentArticle.Accessed = DateTime.Now;
			// article should save last because after saved, follow-up process change details to the article of history and/or favorite
			Settings.CurrentArticle = CacheManager.AddOrUpdateHistoryItem(Settings.CurrentArticle);
			var favorite = CacheManager.GetArticleFromFavorites(Settings.CurrentArticle.Keyword, Settings.CurrentArticle.Language);
			if (favorite != null)
			{
				favorite.AlternativeKeywords = Settings.CurrentArticle.AlternativeKeywords;
				favorite = CacheManager.AddOrUpdateFavoriteItem(favorite);
			}

			// load the article from the cache file or internet
			var htmlText = Settings.CurrentArticle.Html;
			if (string.IsNullOrEmpty(htmlText))
			{
				StartDownloadingPage();
			}
			else
			{
				try
				{
					// strip images from html text if the article was loaded from the cache without a network connection
					// or settings do not allow to download images.
					if ((_isLoadedFromCache && NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.None) || !Settings.DownloadImages)
					{
						htmlText = Helpers.StripImagesFromHtml(htmlText);
					}

					SetScrollbarPosition();
					WebBrowser.NavigateToString(htmlText);
					ProgressPanel.Visibility = Visibility.Collapsed;
					DownloadingProgressBar.Visibility = Visibility.Collapsed;
					LoadingProgressPanel.Visibility = Visibility.Visible;
					LoadingProgressBar.Visibility = Visibility.Visible;
					ApplicationBar.IsVisible = true;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Queued wrapper used where the caller may not be on the UI thread or must let earlier
		/// queued status updates run first.
		/// </summary>
		private void OpenArticleInBrowserControlSync()
		{
			Action action = OpenArticleInBrowserControl;
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}

		/// <summary>
		/// Returns true when the request was handled here: opened from cache, or the not-found
		/// panel shown for an empty keyword or null language. False means the caller must download.
		/// On a miss Settings.CurrentArticle is left null, so callers set a new Article before
		/// downloading.
		/// </summary>
		private bool LoadArticle(string keyword, Language language)
		{
			Settings.CurrentArticle = CacheManager.GetArticleFromHistory(keyword, language);
			var favorite = CacheManager.GetArticleFromFavorites(keyword, language);
			if (favorite != null && Settings.CurrentArticle == null)
				Settings.CurrentArticle = CacheManager.CopyFavoriteToHistory(favorite);

			if (Settings.CurrentArticle != null)
			{
				_isLoadedFromCache = true;
				SetLoadStatusToLoadingFromPhoneSync();
				OpenArticleInBrowserControl();
				return true;
			}

			_isLoadedFromCache = false;
			if (string.IsNullOrEmpty(keyword) || language == null)
			{
				OpenArticleNotFound();
				return true;
			}

			return false;
		}

		/// <summary>
		/// An existing current article, for example on returning to the page, is simply reopened.
		/// Otherwise the Mode query value (random, open, history, favorite, search, any case)
		/// selects the source. A missing or unknown Mode does nothing.
		/// </summary>
		private void LoadPage()
		{
			if (Settings.CurrentArticle != null)
			{
				_isLoadedFromCache = true;
				SetLoadStatusToLoadingFromPhoneSync();
				OpenArticleInBrowserControl();
			}
			else
			{
				var mode = string.Empty;
				if (NavigationContext.QueryString.TryGetValue("Mode", out mode))
				{
					switch (mode.ToLower())
					{
						case "random":
							SetLoadStatusToLoadingFromInternetSync();
							App.Wikipedia.GetRandomArticle(Settings.PrimarySearchLanguage);
							break;
						case "open":
							var keyword = string.Empty;
							NavigationContext.QueryString.TryGetValue("Keyword", out keyword);
							if (string.IsNullOrEmpty(keyword))
							{
								OpenArticleNotFoundSync();
							}
							else
							{
								// Underscores are replaced before decoding, so an encoded
								// underscore survives. For example, "New_York" becomes "New York",
								// but "Ice%5Fage" becomes "Ice_age".
								keyword = System.Net.HttpUtility.UrlDecode(keyword.Replace("_", " "));
								if (!LoadArticle(keyword, Settings.PrimarySearchLanguage))
								{
									SetLoadStatusToValidatingKeywordSync();
									App.Wikipedia.ValidateKeyword(keyword, Settings.PrimarySearchLanguage);
								}
							}
							break;
						case "history":
							var historyArticleId = string.Empty;
							if (NavigationContext.QueryString.TryGetValue("ArticleId", out historyArticleId))
							{
								// ArticleId must be a GUID string; new Guid throws on any other
								// format.
								Settings.CurrentArticle = CacheManager.GetArticleFromHistory(new Guid(historyArticleId));
							}
							if (Settings.CurrentArticle != null)
							{
								_isLoadedFromCache = true;
								SetLoadStatusToLoadingFromPhoneSync();
								OpenArticleInBrowserControl();
							}
							else
							{
								OpenArticleNotFound();
							}
							break;
						case "favorite":
							var favoriteArticleId = string.Empty;
							if (NavigationContext.QueryString.TryGetValue("ArticleId", out favoriteArticleId))
							{
								var favorite = CacheManager.GetArticleFromFavorites(new Guid(favoriteArticleId));
								// Favorites are always opened through a history copy, and the
								// favorite itself is saved again.
								Settings.CurrentArticle = CacheManager.CopyFavoriteToHistory(favorite);
								CacheManager.AddOrUpdateFavoriteItem(favorite);
							}
							if (Settings.CurrentArticle != null)
							{
								_isLoadedFromCache = true;
								SetLoadStatusToLoadingFromPhoneSync();
								OpenArticleInBrowserControl();
							}
							else
							{
								OpenArticleNotFound();
							}
							break;
						// Uses Settings.SearchKeyword; the keyword is validated online only when
						// no cached copy exists.
						case "search":
							if (!LoadArticle(Settings.SearchKeyword, Settings.PrimarySearchLanguage))
							{
								SetLoadStatusToValidatingKeywordSync();
								App.Wikipedia.ValidateKeyword(Settings.SearchKeyword, Settings.PrimarySearchLanguage);
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Script errors are ignored, so a page without scrollToY is not scrolled.
		/// </summary>
		private void ScrollToY(int yPosition)
		{
			try
			{
				WebBrowser.InvokeScript("scrollToY", new string[] { yPosition.ToString() });
			}
			catch
			{
			}
		}

		/// <summary>
		/// Thumb height is the visible height times the page ratio, with the ratio clamped to at
		/// least 0.1. For example, in portrait with PageHeight 972 the ratio is 0.5 and the thumb
		/// is 364. With 9720 the ratio is 0.05, clamped to 0.1, giving 72.8.
		/// </summary>
		private void ResizeScrollBar()
		{
			var currentPageHeight = 0d;
			var pageToPixelRatio = CalculatePagePixelRatio();

			if (Orientation == PageOrientation.Portrait || Orientation == PageOrientation.PortraitUp || Orientation == PageOrientation.PortraitDown)
				currentPageHeight = 728d;
			else
				currentPageHeight = Constants.General.LANDSCAPEHEIGHT;

			pageToPixelRatio = (pageToPixelRatio < 0.1) ? 0.1 : pageToPixelRatio;

			VerticalScrollBar.Height = currentPageHeight * pageToPixelRatio;
		}

		/// <summary>
		/// Visible article area divided by the reported page height. Because the division is done
		/// in double, a PageHeight of 0 gives positive infinity rather than an exception.
		/// </summary>
		private double CalculatePagePixelRatio()
		{
			const double PortraitPageArea = 486;
			const double LandscapePageArea = 317;
			double ratio;

			if (Orientation == PageOrientation.Portrait || Orientation == PageOrientation.PortraitUp || Orientation == PageOrientation.PortraitDown)
				ratio = PortraitPageArea / Settings.CurrentArticle.PageHeight;
			else
				ratio = LandscapePageArea / Settings.CurrentArticle.PageHeight;

			return ratio;
		}

		/// <summary>
		/// The top margin is the scrolled fraction times the track height, minus the extra thumb
		/// height added by the 0.1 clamp. For example, portrait with PageHeight 9720 and YPosition
		/// 4860 gives a fraction of 0.5 and a raw ratio of 0.05. The thumb is then 72.8, the unseen
		/// part 36.4, and the margin 0.5 × (728 − 36.4) = 345.8. A YPosition of 0 or less gives a
		/// margin of 0.
		/// </summary>
		private void SetScrollbarPosition()
		{
			var topMargin = 0d;
			if (Settings.CurrentArticle.YPosition > 0)
			{
				var percentPosition = Settings.CurrentArticle.YPosition / (Settings.CurrentArticle.PageHeight * 1d);
				var currentPageHeight = (Orientation == PageOrientation.Portrait || Orientation == PageOrientation.PortraitUp || Orientation == PageOrientation.PortraitDown) ? 728d : Constants.General.LANDSCAPEHEIGHT;
				var rawPageToPixelRatio = CalculatePagePixelRatio();
				var pageToPixelRatio = (rawPageToPixelRatio < 0.1) ? 0.1 : rawPageToPixelRatio;

				var scrollBarTotalH = currentPageHeight * pageToPixelRatio;
				var heightNotVisible = scrollBarTotalH - (currentPageHeight * rawPageToPixelRatio);
				topMargin = percentPosition * (currentPageHeight - heightNotVisible);
			}

			VerticalScrollBar.Margin = new Thickness(0, topMargin, 0, 0);
		}

		/// <summary>
		/// Asks the page script to report height and position. The replies come back through
		/// WebBrowser_ScriptNotify, not as return values.
		/// </summary>
		private void GetWebBrowserDimensions()
		{
			try
			{
				WebBrowser.InvokeScript("getPageHeight");
				WebBrowser.InvokeScript("getYPosition");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Runs on the background thread started by the orientation change, then queues the script
		/// calls back onto the UI thread.
		/// </summary>
		private void GetWebBrowserDimensionsSync()
		{
			// wait some millisec. otherwise it will return the wrongly Dimensions
			Thread.Sleep(100);
			Action action = GetWebBrowserDimensions;
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}
		#endregion
	}
}
