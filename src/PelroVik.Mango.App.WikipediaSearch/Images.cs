using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PelroVik.Mango.App.WikipediaSearch.Data;

namespace PelroVik.Mango.App.WikipediaSearch
{
    public class Images
    {
        private const string _rootPath = "Images/Icons";
        private static Images _instance = new Images();

        public Images()
        {
            
        }

        public static Images Instance
        {
            get
            {
                return Images._instance;
            }
        }

        /// <summary>
        /// Each property recomputes its path on every read, so a theme change shows up on the next
        /// read.
        /// </summary>
        public string Search
        {
            get
            {
                return String.Format("/{0}/{1}/{2}", _rootPath, App.CurrentTheme.ToString().ToLower(), "appbar.feature.search.rest.png");
            }
        }

        public string Favorites
        {
            get
            {
                return String.Format("/{0}/{1}/{2}", _rootPath, App.CurrentTheme.ToString().ToLower(), "appbar.favs.rest.png");
            }
        }

        /// <summary>
        /// This property returns the share icon file.
        /// </summary>
        public string Surprise
        {
            get
            {
                return String.Format("/{0}/{1}/{2}", _rootPath, App.CurrentTheme.ToString().ToLower(), "appbar.share.rest.png");
            }
        }

        public string Edit
        {
            get
            {
                return String.Format("/{0}/{1}/{2}", _rootPath, App.CurrentTheme.ToString().ToLower(), "appbar.edit.rest.png");
            }
        }

        public string SelectCircle
        {
            get
            {
                return String.Format("/{0}/{1}/{2}", _rootPath, App.CurrentTheme.ToString().ToLower(), "appbar.selectcircle.rest.png");
            }
        }
    }
}
