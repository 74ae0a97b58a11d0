/*
 * Declares the callback type through which a received 645 frame is handed over.
 */
namespace BelnoRel.DLT645
{
    public delegate void RSDLT645_ReceiveHandler(object sender, RSFrame645 frame);
}
