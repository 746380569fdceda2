/*
 * Enumerates YMODEM sender and receiver stages, including file-info and next-file waits, checksum
 * or CRC-16 checking, standard or 1K packets, and message kinds.
 */
namespace EVTERA.FileTransmit
{
    enum YmodemSendStage
    {
        WaitReceiveRequestFileInfo
      , WaitReceiveRequestFirstPacket
      , PacketSending
      , WaitReceiveAnswerEndTransmit
      , WaitReceiveNextFileReq
    } ;

    enum YmodemReceiveStage
    {
        WaitForFileInfo
      , WaitForFirstPacket
      , PacketReceiving
    } ;

    public enum YModemCheckMode
    {
        CheckSum
      , CRC16
    }

    public enum YModemType
    {
        YModem
      , YModem_1K
    }

    enum YmodemMessageType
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
