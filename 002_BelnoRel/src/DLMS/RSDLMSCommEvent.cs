/*
 * Declares the callback type that hands raw DLMS buffers with a length.
 */
namespace BelnoRel.DLMS
{
    public delegate void RSDLMS_CommHandler(object sender, bool tx, byte[] buf, int len);
}
