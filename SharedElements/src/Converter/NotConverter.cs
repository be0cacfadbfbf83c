/*
 * A converter that negates a bool in both directions, so it also works in two-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SharedElements.Converter
{
  public class NotConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The unboxing cast throws for null or any non-bool value.
      var boolValue = (bool)value;
      return !boolValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var boolValue = (bool)value;
      return !boolValue;
    }
  }
}
