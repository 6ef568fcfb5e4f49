namespace PelroVik.Mango.App.WikipediaSearch {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls;
    
    
    public partial class App : System.Windows.Application {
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/PelroVik.Mango.App.WikipediaSearch;component/App.xaml", System.UriKind.Relative));
        }
    }
}
