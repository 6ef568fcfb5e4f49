/*
 * Holds app-wide constants: page URIs used for navigation, the isolated-storage directory names
 * for history and favorite HTML files, and two screen heights.
 */
using Microsoft.Phone.Marketplace;
using System.Windows;

namespace PelroVik.Mango.App.WikipediaSearch
{
    public class Constants
    {
        public Constants() { }

        public class Navigation
        {
            #region Navigation URL's
            public const string MAINPAGE = "/MainPage.xaml";
            public const string RESULTPAGE = "/Pages/ResultPage.xaml";
            public const string NOINTERNETPAGE = "/Pages/NoInternetPage.xaml";
            public const string JUMPTOPAGE = "/Pages/JumpToPage.xaml";
            public const string ABOUTPAGE = "/Pages/AboutPage.xaml";
            public const string SETTINGSPAGE = "/Pages/SettingsPage.xaml";
            #endregion
        }

        public class General
        {
            #region Directories
            /// <summary>
            /// Article.SaveFile stores each article's HTML as "&lt;directory&gt;/&lt;id&gt;.html"
            /// under one of these names.
            /// </summary>
            public const string HISTORY_DIRECTORY = "History";
            public const string FAVORITE_DIRECTORY = "Favorite";
            #endregion
            /// <summary>
            /// HtmlContent derives its font size from LANDSCAPEHEIGHT: 480 * 0.05 = 24.
            /// </summary>
            public const double PORTRAITHEIGHT = 800;
            public const double LANDSCAPEHEIGHT = 480;
        }
    }
}
