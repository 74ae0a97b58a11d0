/*
 * Lets a PropertyGrid show each enum value by its description text and turn that text back into
 * the value. Anything it does not recognise is left to EnumConverter's usual name handling.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace BelnoRel
{
    /// <summary>
    /// Shows and accepts an enum's [Description] texts in a PropertyGrid.
    /// </summary>
    public class CustomEnumConverter : EnumConverter
    {
        public CustomEnumConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only values of exactly the converter's enum type are described; other values and
            // other target types go to the base.
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
                return RSTools.GetEnumDescription(value);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Linear search in Enum.GetValues order: the first value whose description equals
                // the text wins, and text matching no description goes to the base.
                foreach (object e in Enum.GetValues(EnumType))
                {
                    if (RSTools.GetEnumDescription(e) == (string)value)
                        return e;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
