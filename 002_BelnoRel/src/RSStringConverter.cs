using System.ComponentModel;

namespace BelnoRel
{
    /// <summary>
    /// Offers PropertyStringList as choices in a PropertyGrid and still accepts typed text.
    /// </summary>
    public class RSStringConverter : StringConverter
    {
        public static string[] PropertyStringList = new string[0];

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(PropertyStringList);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }
    }
}
