/*
 * Binds an enum value to a radio-button-style boolean, which is true when the value equals the
 * parameter, and checking it writes the parameter back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SlideImageShow.Views.Developer
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking returns Binding.DoNothing, so the source keeps its value.
            if (value == null || !value.Equals(true))
                return Binding.DoNothing;

            return parameter;
        }
    }
}
