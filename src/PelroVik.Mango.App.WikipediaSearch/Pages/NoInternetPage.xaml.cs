/*
 * Code-behind for the page shown when offline and no cached article is available; it only loads
 * its layout.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace PelroVik.Mango.App.WikipediaSearch.Pages
{
    public partial class NoInternetPage : PhoneApplicationPage
    {
        public NoInternetPage()
        {
            InitializeComponent();
        }
    }
}
