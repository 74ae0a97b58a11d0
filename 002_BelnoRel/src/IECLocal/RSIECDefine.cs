/*
 * Declares the text callback for IEC local traffic and message formats numbered from 1, so 0 names
 * none.
 */
using System.Text;

namespace BelnoRel.IECLocal
{
    public delegate void RSIECLocalCommHandler(object sender, string msg, bool tx);

    public enum RSIECLocalMessageFormat
    {
        Ascii = 1,      // 可见字符
        Ascii_Format,   // 格式敏感可见字符
        Hex_Format,     // 格式敏感十六进制字符
    }
}
