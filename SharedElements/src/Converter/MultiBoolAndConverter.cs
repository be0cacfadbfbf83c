/*
 * A multi-binding converter that returns true only when every bound value is a bool and all of
 * them are true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SharedElements.Converter
{
  public class MultiBoolAndConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // An empty values array returns true.
      var result = true;

      foreach (var value in values)
      {
        // A non-bool value such as DependencyProperty.UnsetValue makes the result false at once.
        if (value is bool == false)
        {
          // Not a bool value!
          return false;
        }

        var valueAsBool = (bool)value;
        // Once false, the result stays false; for example, {true, false, true} gives false.
        result = result ? valueAsBool : false;
      }

      return result;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
