using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace LormeDor.SST.Plugins.Back.Terminals
{
    /// <summary>
    /// Maps a bound value to a check state by equality with the converter parameter, so several
    /// radio-style controls can share one property.
    /// </summary>
    public class ComparisonConverter : IValueConverter
    {
        //this method is called when the value from the backend is set onto the UI control
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // backend validation... just in case
            if (null == value)
            {
                // A null source leaves the control in the indeterminate state rather than
                // unchecked.
                return (bool?)null;
            }

            // compare with the parameter value 
            return value.Equals(parameter);
        }

        //this method is called when the change in the control is passed to the data layer
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // backend validation... just in case
            if (null == value || !value.Equals(true))
            {
                // Only a checked control writes back; unchecking leaves the source unchanged, so
                // the newly checked sibling sets the value.
                return Binding.DoNothing;
            }

            // return the parameter value
            return parameter;
        }
    }

}
