namespace PelroVik.Mango.App.WikipediaSearch {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls;
    
    
    public partial class MainPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal Microsoft.Phone.Controls.Pivot MainPivot;
        internal Microsoft.Phone.Controls.PivotItem SearchPivotItem;
        internal System.Windows.Controls.TextBox SearchTextBox;
        internal System.Windows.Controls.Button SearchButton;
        internal System.Windows.Controls.ListBox SearchSuggestionListBox;
        internal System.Windows.Controls.TextBlock TipsTextBlock;
        internal Microsoft.Phone.Controls.PivotItem HistoryPivotItem;
        internal System.Windows.Controls.ListBox HistoryListBox;
        internal Microsoft.Phone.Controls.PivotItem FavoritesPivotItem;
        internal System.Windows.Controls.ListBox FavoritesListBox;
        internal PelroVik.Mango.Controls.MessageBoxNoBeep MessageBoxNoBeep;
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/PelroVik.Mango.App.WikipediaSearch;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.MainPivot = ((Microsoft.Phone.Controls.Pivot)(this.FindName("MainPivot")));
            this.SearchPivotItem = ((Microsoft.Phone.Controls.PivotItem)(this.FindName("SearchPivotItem")));
            this.SearchTextBox = ((System.Windows.Controls.TextBox)(this.FindName("SearchTextBox")));
            this.SearchButton = ((System.Windows.Controls.Button)(this.FindName("SearchButton")));
            this.SearchSuggestionListBox = ((System.Windows.Controls.ListBox)(this.FindName("SearchSuggestionListBox")));
            this.TipsTextBlock = ((System.Windows.Controls.TextBlock)(this.FindName("TipsTextBlock")));
            this.HistoryPivotItem = ((Microsoft.Phone.Controls.PivotItem)(this.FindName("HistoryPivotItem")));
            this.HistoryListBox = ((System.Windows.Controls.ListBox)(this.FindName("HistoryListBox")));
            this.FavoritesPivotItem = ((Microsoft.Phone.Controls.PivotItem)(this.FindName("FavoritesPivotItem")));
            this.FavoritesListBox = ((System.Windows.Controls.ListBox)(this.FindName("FavoritesListBox")));
            this.MessageBoxNoBeep = ((PelroVik.Mango.Controls.MessageBoxNoBeep)(this.FindName("MessageBoxNoBeep")));
        }
    }
}
