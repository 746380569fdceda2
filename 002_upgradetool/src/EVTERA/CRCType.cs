/*
 * Lists nine CRC-16 variants and two CRC-32 variants as selectable checksum algorithms.
 */
namespace EVTERA
{
    /// <summary>
    /// CRC calc type
    /// </summary>
    public enum CRCType
    {
        CRC16_IBM
      , CRC16_MAXIM
      , CRC16_USB
      , CRC16_MODBUS
      , CRC16_CCITT
      , CRC16_CCITT_FALSE
      , CRC16_X25
      , CRC16_XMODEM
      , CRC16_DNP
      , CRC32
      , CRC32_MPEG2
    }
}
