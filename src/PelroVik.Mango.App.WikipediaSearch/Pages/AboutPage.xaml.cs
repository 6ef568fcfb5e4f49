/*
 * The about page shows the app's name with the running assembly's version and a change log. Its
 * two buttons open the phone store's publisher search and the app's review page. The constructor
 * depends on InitializeComponent, which loads the page markup once and fills the named control
 * fields.
 */
namespace PelroVik.Mango.App.WikipediaSearch.Pages {
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Tasks;
    
    
    /// <summary>
    /// Page class
    /// </summary>
    public class AboutPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        /// <summary>
        /// These fields stay null until InitializeComponent looks each one up by name in the loaded
        /// markup.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.StackPanel TitlePanel;
        internal System.Windows.Controls.TextBlock ApplicationTitle;
        internal System.Windows.Controls.TextBlock PageTitle;
        internal System.Windows.Controls.Grid ContentPanel;
        internal System.Windows.Controls.TextBlock NameAndVersionTextBlock;
        internal System.Windows.Controls.TextBlock ChangeLogTextBlock;
        /// <summary>
        /// Once set, this makes later InitializeComponent calls return at once instead of loading
        /// the markup again.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// Initializes a new instance of the AboutPage class.
        /// </summary>
        public AboutPage() {
            // Must run first, since it assigns the named text blocks that the following lines
            // write to.
            this.InitializeComponent();
            string s = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            string version = s.Substring(s.IndexOf("Version=") + 8, (s.IndexOf(", Culture") - (s.IndexOf("Version=") + 8)));
            this.NameAndVersionTextBlock.Text = string.Format("{0} v{1}", Resources.AppResources.WikipediaSearch, version);
            this.ChangeLogTextBlock.Text = Resources.Code.ChangeLog;
        }

        private void PelroVikButton_Click(object sender, RoutedEventArgs e) {
            MarketplaceSearchTask msTask = new MarketplaceSearchTask();
            // Opens the store search for the publisher's name, which lists its other apps.
            msTask.SearchTerms = "PelroVik";
            msTask.Show();
        }

        private void ReviewButton_Click(object sender, RoutedEventArgs e) {
            MarketplaceReviewTask msTask = new MarketplaceReviewTask();
            // With no app given, the review task opens the store review page for this app.
            msTask.Show();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/PelroVik.Mango.App.WikipediaSearch;component/Pages/AboutPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.TitlePanel = ((System.Windows.Controls.StackPanel)(this.FindName("TitlePanel")));
            this.ApplicationTitle = ((System.Windows.Controls.TextBlock)(this.FindName("ApplicationTitle")));
            this.PageTitle = ((System.Windows.Controls.TextBlock)(this.FindName("PageTitle")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.NameAndVersionTextBlock = ((System.Windows.Controls.TextBlock)(this.FindName("NameAndVersionTextBlock")));
            this.ChangeLogTextBlock = ((System.Windows.Controls.TextBlock)(this.FindName("ChangeLogTextBlock")));
        }
    }
}
