/*
 * Converts between a bound value and a boolean meaning "equals the converter parameter", as used
 * by choice-style bindings.
 */
using System;
using System.Windows.Data;

namespace LormeDor.Plugin.Back.SmartKiosk.Terminals
{
    public class ComparisonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value?.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A false or null value leaves the source unchanged instead of writing a value back.
            if (value == null || !value.Equals(true))
                return Binding.DoNothing;
            return parameter;
        }
    }
}
