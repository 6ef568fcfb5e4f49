namespace PelroVik.Mango.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls;
    
    
    public partial class MessageBoxNoBeep : System.Windows.Controls.UserControl {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Grid MessageBoxGrid;
        internal System.Windows.Controls.TextBlock TitleText;
        internal System.Windows.Controls.TextBlock MessageText;
        internal System.Windows.Controls.Button OkButton;
        internal System.Windows.Controls.Button CancelButton;
        internal System.Windows.Controls.Button YesButton;
        internal System.Windows.Controls.Button NoButton;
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/PelroVik.Mango.Controls;component/MessageBoxNoBeep.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.MessageBoxGrid = ((System.Windows.Controls.Grid)(this.FindName("MessageBoxGrid")));
            this.TitleText = ((System.Windows.Controls.TextBlock)(this.FindName("TitleText")));
            this.MessageText = ((System.Windows.Controls.TextBlock)(this.FindName("MessageText")));
            this.OkButton = ((System.Windows.Controls.Button)(this.FindName("OkButton")));
            this.CancelButton = ((System.Windows.Controls.Button)(this.FindName("CancelButton")));
            this.YesButton = ((System.Windows.Controls.Button)(this.FindName("YesButton")));
            this.NoButton = ((System.Windows.Controls.Button)(this.FindName("NoButton")));
        }
    }
}
