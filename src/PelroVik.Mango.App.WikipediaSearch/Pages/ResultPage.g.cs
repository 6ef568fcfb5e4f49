namespace PelroVik.Mango.App.WikipediaSearch.Pages {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls;
    
    
    public partial class ResultPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Grid ContentPanel;
        internal Microsoft.Phone.Controls.WebBrowser WebBrowser;
        internal System.Windows.Shapes.Rectangle VerticalScrollBar;
        internal System.Windows.Controls.Grid ProgressPanel;
        internal Microsoft.Phone.Controls.PerformanceProgressBar DownloadingProgressBar;
        internal System.Windows.Controls.TextBlock ProgressTextBlock;
        internal System.Windows.Controls.Grid NotFoundPanel;
        internal System.Windows.Controls.Grid ErrorPanel;
        internal System.Windows.Controls.Grid JumpToPanel;
        internal System.Windows.Controls.Grid SectionsPanel;
        internal System.Windows.Controls.ListBox SectionsListBox;
        internal System.Windows.Controls.Grid LanguagesPanel;
        internal System.Windows.Controls.ListBox LanguagesListBox;
        internal System.Windows.Controls.Grid LoadingProgressPanel;
        internal Microsoft.Phone.Controls.PerformanceProgressBar LoadingProgressBar;
        internal PelroVik.Mango.Controls.MessageBoxNoBeep MessageBoxNoBeep;
        internal PelroVik.Mango.Controls.ShareBox ShareBox;
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/PelroVik.Mango.App.WikipediaSearch;component/Pages/ResultPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.WebBrowser = ((Microsoft.Phone.Controls.WebBrowser)(this.FindName("WebBrowser")));
            this.VerticalScrollBar = ((System.Windows.Shapes.Rectangle)(this.FindName("VerticalScrollBar")));
            this.ProgressPanel = ((System.Windows.Controls.Grid)(this.FindName("ProgressPanel")));
            this.DownloadingProgressBar = ((Microsoft.Phone.Controls.PerformanceProgressBar)(this.FindName("DownloadingProgressBar")));
            this.ProgressTextBlock = ((System.Windows.Controls.TextBlock)(this.FindName("ProgressTextBlock")));
            this.NotFoundPanel = ((System.Windows.Controls.Grid)(this.FindName("NotFoundPanel")));
            this.ErrorPanel = ((System.Windows.Controls.Grid)(this.FindName("ErrorPanel")));
            this.JumpToPanel = ((System.Windows.Controls.Grid)(this.FindName("JumpToPanel")));
            this.SectionsPanel = ((System.Windows.Controls.Grid)(this.FindName("SectionsPanel")));
            this.SectionsListBox = ((System.Windows.Controls.ListBox)(this.FindName("SectionsListBox")));
            this.LanguagesPanel = ((System.Windows.Controls.Grid)(this.FindName("LanguagesPanel")));
            this.LanguagesListBox = ((System.Windows.Controls.ListBox)(this.FindName("LanguagesListBox")));
            this.LoadingProgressPanel = ((System.Windows.Controls.Grid)(this.FindName("LoadingProgressPanel")));
            this.LoadingProgressBar = ((Microsoft.Phone.Controls.PerformanceProgressBar)(this.FindName("LoadingProgressBar")));
            this.MessageBoxNoBeep = ((PelroVik.Mango.Controls.MessageBoxNoBeep)(this.FindName("MessageBoxNoBeep")));
            this.ShareBox = ((PelroVik.Mango.Controls.ShareBox)(this.FindName("ShareBox")));
        }
    }
}
