/*
 * Enumerates XMODEM sender and receiver stages, checksum or CRC-16 checking, the standard or 1K
 * packet variant, and message kinds.
 */
namespace EVTERA.FileTransmit
{
    enum XmodemSendStage
    {
        WaitReceiveRequest
        , PacketSending
        , WaitReceiveAnswerEndTransmit
    }

    enum XmodemReceiveStage
    {
        WaitForFirstPacket
        , PacketReceiving
    }

    public enum XModemCheckMode
    {
        CheckSum
        , CRC16
    }

    public enum XModemType
    {
        XModem
      , XModem_1K
    }

    enum XmodemMessageType
    {
        KEY_C
      , ACK
      , NAK
      , EOT
      , PACKET
      , PACKET_ERROR
      , CAN
    }
}
