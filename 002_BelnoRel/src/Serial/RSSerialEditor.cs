using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace BelnoRel.Serial
{
    /// <summary>
    /// Edits a SerialConfig text in a PropertyGrid through the settings dialog of Serial.
    /// </summary>
    public class RSSerialEditor : UITypeEditor
    {
        public static RSSerial Serial;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            Serial.ShowConfig();
            return Serial.ToString();
        }
    }
}
