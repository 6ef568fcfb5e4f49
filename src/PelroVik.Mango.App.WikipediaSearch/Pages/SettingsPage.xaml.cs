/*
 * Shows the app's settings page and links its image-download checkbox and its two search-language
 * pickers to the static Settings. Every user change is written straight back to Settings. When the
 * page loads, the controls are filled from Settings. The _isLoading flag makes the selection
 * handlers ignore the events raised while the pickers get their item lists.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

using PelroVik.Mango.App.WikipediaSearch.Data;

namespace PelroVik.Mango.App.WikipediaSearch.Pages
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        /// <summary>
        /// True only while the pickers' ItemsSource is being assigned in the Loaded handler. During
        /// that time the selection handlers do not write to Settings.
        /// </summary>
        private bool _isLoading = false;

        public SettingsPage()
        {
            InitializeComponent();
        }

        private void DownloadImagesCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.DownloadImages = false;
        }

        private void DownloadImagesCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Settings.DownloadImages = true;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoading = true;

            // Setting IsChecked can raise Checked or Unchecked. Those handlers then write the same
            // value back to Settings.DownloadImages.
            DownloadImagesCheckBox.IsChecked = Settings.DownloadImages;
            PrimaryLanguageListPicker.ItemsSource = Settings.SearchLanguageCollection;
            SecondaryLanguageListPicker.ItemsSource = Settings.SearchLanguageCollection;

            // The flag is cleared before SelectedItem is set. Any SelectionChanged that those two
            // assignments raise therefore passes the guard and saves the looked-up language to
            // Settings again.
            _isLoading = false;

            // The selected item is found by language code in the collection used as ItemsSource,
            // rather than set to the stored setting object itself.
            PrimaryLanguageListPicker.SelectedItem = Helpers.GetSearchLanguageByCode(Settings.PrimarySearchLanguage.LanguageCode);
            SecondaryLanguageListPicker.SelectedItem = Helpers.GetSearchLanguageByCode(Settings.SecondarySearchLanguage.LanguageCode);
        }

        private void PrimaryLanguageListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection is saved only when exactly one item was added and the page is not
            // loading. A cleared selection, with no added item, leaves Settings unchanged.
            if (e.AddedItems.Count == 1 && !_isLoading)
            {
                PrimaryLanguageListPicker.SelectedItem = (PelroVik.Mango.App.WikipediaSearch.Data.Language)e.AddedItems[0];
                Settings.PrimarySearchLanguage = (PelroVik.Mango.App.WikipediaSearch.Data.Language)e.AddedItems[0];
            }
        }

        private void SecondaryLanguageListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 1 && !_isLoading)
            {
                SecondaryLanguageListPicker.SelectedItem = (PelroVik.Mango.App.WikipediaSearch.Data.Language)e.AddedItems[0];
                Settings.SecondarySearchLanguage = (PelroVik.Mango.App.WikipediaSearch.Data.Language)e.AddedItems[0];
            }
        }
    }
}
