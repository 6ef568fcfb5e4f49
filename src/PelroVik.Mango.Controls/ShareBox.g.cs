namespace PelroVik.Mango.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls;
    
    
    public partial class ShareBox : System.Windows.Controls.UserControl {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Grid MessageBoxGrid;
        internal System.Windows.Controls.Button EmailButton;
        internal System.Windows.Controls.Button SmsButton;
        internal System.Windows.Controls.Button SocialMediaButton;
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/PelroVik.Mango.Controls;component/ShareBox.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.MessageBoxGrid = ((System.Windows.Controls.Grid)(this.FindName("MessageBoxGrid")));
            this.EmailButton = ((System.Windows.Controls.Button)(this.FindName("EmailButton")));
            this.SmsButton = ((System.Windows.Controls.Button)(this.FindName("SmsButton")));
            this.SocialMediaButton = ((System.Windows.Controls.Button)(this.FindName("SocialMediaButton")));
        }
    }
}
