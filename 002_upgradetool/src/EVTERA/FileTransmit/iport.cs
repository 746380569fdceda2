/*
 * Declares the contract for a packet-based file-transfer protocol and the delegate types it uses.
 * The protocol side raises events for start, next packet, resend, abort, timeout, end and packet
 * received, and its owner replies through SendPacket. ITransmitUart carries the byte link:
 * outgoing frames leave through SendToUartEvent and incoming bytes arrive through
 * ReceivedFromUart.
 */
using System;

namespace EVTERA.FileTransmit
{
    internal interface IFileTransmit : ITransmitUart
    {
        event EventHandler StartSend;
        event EventHandler StartReceive;
        event EventHandler SendNextPacket;
        event EventHandler ReSendPacket;
        event EventHandler AbortTransmit;
        event EventHandler TransmitTimeOut;
        event EventHandler EndOfTransmit;
        event PacketEventHandler ReceivedPacket;
        void SendPacket(PacketEventArgs packet);
        void Start();
        void Stop();
        void Abort();
    }

    internal interface ITransmitUart
    {
        event SendToUartEventHandler SendToUartEvent;
        void ReceivedFromUart(byte[] data);
    }

    public delegate void PacketEventHandler(object sender, PacketEventArgs e);

    public delegate void SendToUartEventHandler(object sender, SendToUartEventArgs e);

    public enum TransmitMode
    {
        Receive
      , Send
    }
}
