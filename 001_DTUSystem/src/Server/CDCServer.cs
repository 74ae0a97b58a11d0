/*
 * Declares the server's event vocabulary: a callback that carries an event kind, socket info and a
 * byte range, an enum of client, device and socket event kinds, and a callback for error text.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace DTUSystem.Server
{
    public delegate void CDCEventComm(object sender, CEnumEvent flag, CSocketInfo psi, byte[] data, int offset, int dlen);
    public enum CEnumEvent
    {
        sfAcceptClient,
        sfCloseClient,
        sfClientSend,
        sfClientRecv,
        sfClientChannel,
        sfClientAsk,


        sfAcceptDevice,
        sfCloseDevice,
        sfDeviceSend,
        sfDeviceRecv,
        sfDeviceChannel,
        sfDeviceEvent,
        sfDeviceAsk,
        sfDeviceRespon,
        sfExcpetion,
        sfAcceptSocket,
        sfCloseSocket
    }

    public delegate void CEventException(object sender, string error);
}
