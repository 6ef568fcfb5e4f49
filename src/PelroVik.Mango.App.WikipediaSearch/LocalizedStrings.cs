/*
 * Exposes one shared AppResources instance, created once per app domain, through an instance
 * property so every LocalizedStrings object returns that same resource object.
 */
using System.Windows;
using PelroVik.Mango.App.WikipediaSearch.Resources;


namespace PelroVik.Mango.App.WikipediaSearch
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        private static AppResources _localizedResources = new AppResources();

        public AppResources LocalizedResources { get { return _localizedResources; } }
    }
}
