using System;

namespace EVTERA.FileTransmit
{
    /// <summary>
    /// One packet of the transfer: its number and its data, as the caller hands them over.
    /// </summary>
    public class PacketEventArgs : EventArgs
    {
        public int PacketNo { get; private set; }
        public byte[] Packet { get; private set; }

        public PacketEventArgs(int packetNo, byte[] packet)
        {
            PacketNo = packetNo;
            Packet = packet;
        }
    }

    /// <summary>
    /// Bytes the protocol wants written to the port.
    /// </summary>
    public class SendToUartEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public SendToUartEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
