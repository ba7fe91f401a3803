using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SlideImageShow.Views.Converters
{
    /// <summary>
    /// Ein IMultiValueConverter, der die Sichtbarkeit steuert.
    /// Die Sichtbarkeit wird auf Visible gesetzt, wenn mindestens eine der geboundenen Eigenschaften true ist.
    /// Ansonsten wird sie auf Collapsed gesetzt.
    /// </summary>
    public class BooleanOrToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Non-bool entries such as null or an unset binding value are ignored; an empty array
        /// gives Collapsed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Wenn irgendeiner der Werte 'true' ist...
            if (values.OfType<bool>().Any(b => b))
            {
                return Visibility.Visible;
            }
            // ...ansonsten verstecken.
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding through this converter throws.
            throw new NotSupportedException();
        }
    }
}
