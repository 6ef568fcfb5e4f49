/*
 * Binding converter that ignores the bound value and returns "White" under the dark theme and
 * "Black" otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Microsoft.Phone.Controls;

namespace PelroVik.Mango.App.WikipediaSearch.Data
{
    public class ListItemColorConverter : IValueConverter
    {
        /// <summary>
        /// The theme is read when the binding converts, so an item takes on a new theme only when
        /// its binding is evaluated again.
        /// </summary>
        Object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (App.CurrentTheme == Theme.Dark)
            {
                return "White";
            }
            else
            {
                return "Black";
            }
        }

        Object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings work with this converter, since ConvertBack throws.
            throw new NotImplementedException();
        }
    }
}
