/*
 * Holds one MAC-layer request or result as plain public fields: which operation to run, the bytes
 * to send, the bytes received and an error flag; it has no behaviour of its own.
 */
namespace BelnoRel
{
    public class RSMacLayer
    {
        public enum RSMac_Operate
        {
            [System.ComponentModel.Description("MAC层连接")]
            Mac_Connect,
            [System.ComponentModel.Description("MAC层断开连接")]
            Mac_Disconnect,
            [System.ComponentModel.Description("MAC发送数据")]
            Mac_Send,
            [System.ComponentModel.Description("MAC接收数据")]
            Mac_Receive,
            [System.ComponentModel.Description("MAC清除缓存")] 
            Mac_Clear, 
        };

        public bool MacError;
        public RSMac_Operate MacOperate;
        public byte[] TxBuf;
        public byte[] RxBuf;
    }
}
