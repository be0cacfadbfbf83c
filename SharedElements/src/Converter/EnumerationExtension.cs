/*
 * A XAML markup extension that turns an enum type into an array of value/description pairs for
 * binding, for example as a ComboBox's ItemsSource. The constructor validates the type through the
 * EnumType setter. ProvideValue pairs each value of Enum.GetValues with the text of its
 * DescriptionAttribute, or with its name when it has none.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace SharedElements.Converter
{
  public class EnumerationExtension : MarkupExtension
  {
    private Type _enumType;

    public EnumerationExtension(Type enumType)
    {
      if (enumType == null)
      {
        throw new ArgumentNullException(nameof(enumType));
      }

      EnumType = enumType;
    }

    public Type EnumType
    {
      get { return _enumType; }
      private set
      {
        // The equality check runs on the raw argument, before a nullable type is unwrapped.
        if (_enumType == value)
        {
          return;
        }

        // A nullable enum type passes this check through its underlying enum type, which is the
        // type kept.
        var enumType = Nullable.GetUnderlyingType(value) ?? value;

        if (enumType.IsEnum == false)
        {
          throw new ArgumentException("Type must be an Enum.");
        }

        _enumType = enumType;
      }
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      var enumValues = Enum.GetValues(EnumType);

      return
      (
        from object enumValue in enumValues
        select new EnumerationMember
        {
          Value = enumValue,
          Description = GetDescription(enumValue)
        }).ToArray();
    }

    private string GetDescription(object enumValue)
    {
      // GetField looks the value up by its name, so it finds the enum member's field and that
      // field's DescriptionAttribute, if any.
      var descriptionAttribute = EnumType.GetField(enumValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;

      return descriptionAttribute != null ? descriptionAttribute.Description : enumValue.ToString();
    }

    /// <summary>
    /// Each array element is one of these: Value is the boxed enum value and Description is the
    /// display text.
    /// </summary>
    public class EnumerationMember
    {
      public string Description { get; set; }
      public object Value { get; set; }
    }
  }
}
