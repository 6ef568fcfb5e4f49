namespace PelroVik.Mango.App.WikipediaSearch.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls;
    
    
    public partial class HtmlContent : System.Windows.Controls.UserControl {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal Microsoft.Phone.Controls.WrapPanel WrapPanel;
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/PelroVik.Mango.App.WikipediaSearch;component/Controls/HtmlContent.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.WrapPanel = ((Microsoft.Phone.Controls.WrapPanel)(this.FindName("WrapPanel")));
        }
    }
}
