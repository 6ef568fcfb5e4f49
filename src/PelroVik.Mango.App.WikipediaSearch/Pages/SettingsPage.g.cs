namespace PelroVik.Mango.App.WikipediaSearch.Pages {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls;
    
    
    public partial class SettingsPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.StackPanel TitlePanel;
        internal System.Windows.Controls.TextBlock ApplicationTitle;
        internal System.Windows.Controls.TextBlock PageTitle;
        internal System.Windows.Controls.StackPanel ContentPanel;
        internal System.Windows.Controls.CheckBox DownloadImagesCheckBox;
        internal Microsoft.Phone.Controls.ListPicker PrimaryLanguageListPicker;
        internal Microsoft.Phone.Controls.ListPicker SecondaryLanguageListPicker;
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/PelroVik.Mango.App.WikipediaSearch;component/Pages/SettingsPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.TitlePanel = ((System.Windows.Controls.StackPanel)(this.FindName("TitlePanel")));
            this.ApplicationTitle = ((System.Windows.Controls.TextBlock)(this.FindName("ApplicationTitle")));
            this.PageTitle = ((System.Windows.Controls.TextBlock)(this.FindName("PageTitle")));
            this.ContentPanel = ((System.Windows.Controls.StackPanel)(this.FindName("ContentPanel")));
            this.DownloadImagesCheckBox = ((System.Windows.Controls.CheckBox)(this.FindName("DownloadImagesCheckBox")));
            this.PrimaryLanguageListPicker = ((Microsoft.Phone.Controls.ListPicker)(this.FindName("PrimaryLanguageListPicker")));
            this.SecondaryLanguageListPicker = ((Microsoft.Phone.Controls.ListPicker)(this.FindName("SecondaryLanguageListPicker")));
        }
    }
}
