/*
 * Holds per-connection state for a socket session: identity key, endpoint, socket tokens,
 * timestamps, a sequence counter and a message buffer. The constructor stamps the login time and
 * allocates the buffers; the remaining fields keep their defaults until something assigns them.
 */
using System;
using System.Net;
using System.Net.Sockets;
using BelnoRel.Sockets;

namespace DTUSystem.Server
{
	public class CSocketInfo
	{
        public byte[] KeyInfo;
        public string KeyValue;  //ID  
        public EndPoint RemoteEndPoint;
        public RSSocketToken Token;
        public RSSocketToken TokenClient;
        public DateTime LogTime;   //登录时间 
        public DateTime SessionTime; //会话时间
        public DateTime ResponseTime; //回应时间
        public int ReqSeq;
        public int OutOperate;
        public bool Closing;
        public byte[] Msg;
        public int MsgLen;
        public object m_object;

		public CSocketInfo(int bufferSize)
		{
			this.KeyValue = "";
			LogTime = System.DateTime.Now;
            OutOperate = 0; //0 是正常运行  1 接收超时断开  2 发送超时断开
            Closing = false;
            Msg = new byte[bufferSize];
            MsgLen = 0;
            // KeyInfo is always 12 bytes, whatever bufferSize is.
            KeyInfo = new byte[12];
            ReqSeq = 0;
		}
	}
}
