using System;
using System.Windows.Data;

namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// Binds an enum to radio buttons: true when the value's name equals the parameter, ignoring
    /// case.
    /// </summary>
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;
            string checkValue = value.ToString();
            string targetValue = parameter.ToString();
            return checkValue.Equals(targetValue,
                     StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return null;
            // The value must be a bool, as from IsChecked.
            bool useValue = (bool)value;
            string targetValue = parameter.ToString();

            // Only a checked button writes back; an unchecked one leaves the source as it is.
            // Enum.Parse throws if the parameter is not a member of the target enum.
            if (useValue)
                return Enum.Parse(targetType, targetValue);

            return Binding.DoNothing;
        }
    }
}
