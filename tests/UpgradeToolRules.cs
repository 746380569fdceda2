// The rules upgrade_tool's jobs rest on: crown frames and replies, the config image check, hex
// parsing, and the XModem sender.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using crown_protocol;
using EVTERA.FileTransmit;
using upgrade_tool;
using Xunit;

namespace Tests
{
    public class CrownProtocolTests
    {
        [Fact]
        public void Packet_is_stx_length_payload_sum_etx()
        {
            // STX 0x02, the payload length 2 as two bytes low first (02 00), the payload FF 02,
            // then its sum 0xFF + 0x02 = 0x0101 as two bytes low first (01 01), and ETX 0x03.
            Assert.Equal(new byte[] { 0x02, 0x02, 0x00, 0xFF, 0x02, 0x01, 0x01, 0x03 }, protocol_crown.packet_cmd(new byte[] { 0xFF, 0x02 }, 2));
        }

        [Fact]
        public void Product_info_reply_is_parsed_and_one_without_the_command_is_not()
        {
            string lines = "Product Ver:CN31-V1.1.5.1;\r\nCodeSet Ver:CN31E-1.1.0.0;\r\nDecoder Ver:1.0.0.0;\r\nCamera: GC031A-IR;\r\n"
                         + "Serial Number:;\r\nSerial Number(default):;\r\nDeviceId:25FFD4051850534D626C1845;\r\nManufacturing Date:2019-08-06;\r\n";
            // The reply has to start with the product-info command text; each field is the text
            // between its label's colon and the semicolon.
            ProtocolData_ProductInfo info = protocol_cmd.ParserCmd_ProductInfo(protocol_cmd.str_cmd_get_product_info + lines);
            Assert.Equal("CN31-V1.1.5.1", info.productVer);
            Assert.Equal("CN31E-1.1.0.0", info.codesetVer);
            Assert.Equal("1.0.0.0", info.decoderVer);
            // The space after "Camera:" does not appear in the parsed value.
            Assert.Equal("GC031A-IR", info.cameraModel);
            // An empty field gives an empty string, not null.
            Assert.Equal("", info.serialNumber);
            Assert.Equal("", info.serialNumberDef);
            Assert.Equal("25FFD4051850534D626C1845", info.deviceId);
            Assert.Equal("2019-08-06", info.manufacturingDate);

            // The same lines without the command text in front give null.
            Assert.Null(protocol_cmd.ParserCmd_ProductInfo(lines));
        }

        [Theory]
        [InlineData("^TESTF03.config:1A,ff,,", new byte[] { 0x1A, 0xFF })]
        [InlineData("1A,ff", null)]
        public void Config_reply_gives_the_hex_bytes_after_the_label(string reply, byte[] bytes)
        {
            // After the label, hex pairs are read in either case and empty fields are skipped, so
            // "1A,ff,," gives two bytes; a reply without the label gives null.
            Assert.Equal(bytes, protocol_cmd.ParserCmd_Config(reply));
        }

        /// <summary>11-byte header (type, version, header size, file size LE, config size, LRC, flag) and 4 bytes.</summary>
        [Theory]
        [InlineData(11, 15, 0x08, true)]
        [InlineData(10, 15, 0x08, false)]   // header size
        [InlineData(11, 16, 0x08, false)]   // file size past the data
        [InlineData(11, 10, 0x08, false)]   // file size inside the header
        [InlineData(11, 15, 0x09, false)]   // LRC: 12 ^ 34 ^ 56 ^ 78 is 08
        public void Config_image_check(byte head_size, byte file_size, byte lrc, bool ok)
        {
            // The header is 11 bytes and 4 config bytes follow, so the good file size is 11 + 4 =
            // 15; 16 runs past the 15-byte array and 10 ends inside the header. An LRC of 0x09
            // differs from the 0x08 the four bytes give.
            byte[] data = { 0x43, 0x46, 1, 0, 0, head_size, file_size, 0, 4, lrc, 0, 0x12, 0x34, 0x56, 0x78 };
            Assert.Equal(ok, ProtocolConfigFile.CheckByteData(data, data.Length));
        }

        [Theory]
        [InlineData("ABC", 3, new byte[] { 0xAB })]
        [InlineData("ABCD", 10, new byte[] { 0xAB, 0xCD })]
        [InlineData("A", 1, null)]
        public void Hex_text_is_read_in_pairs(string text, int len, byte[] bytes)
        {
            // Only whole pairs are read: "ABC" with length 3 gives one byte, and a length of 10
            // past the end of "ABCD" still gives two. A lone "A" gives null.
            Assert.Equal(bytes, utils.hex_str_to_byte(text, len));
        }
    }

    public class XModemTests
    {
        /// <summary>
        /// A 1K sender with 2 as its third argument; the NAK test below expects two resends and
        /// then an abort.
        /// </summary>
        readonly XModem xmodem = new XModem(TransmitMode.Send, XModemType.XModem_1K, 2);
        /// <summary>
        /// Each frame the sender hands to SendToUartEvent, in order.
        /// </summary>
        readonly List<byte[]> sent = new List<byte[]>();
        readonly List<string> events = new List<string>();

        public XModemTests()
        {
            // The handlers are added before Start so that the start event is recorded.
            xmodem.SendToUartEvent += (s, e) => sent.Add(e.Data);
            xmodem.StartSend += (s, e) => events.Add("start");
            xmodem.ReSendPacket += (s, e) => events.Add("resend");
            xmodem.AbortTransmit += (s, e) => events.Add("abort");
            xmodem.Start();
            // 'C' is the receiver's request for CRC mode, and the tests below expect the "start"
            // event to be recorded by this point.
            xmodem.ReceivedFromUart(new byte[] { (byte)'C' });
        }

        [Fact]
        public void Known_1k_block_is_framed_with_its_crc16()
        {
            // leading zeros leave CRC16-XMODEM unchanged, so the block's CRC is that of "123456789", 0x31C3
            byte[] block = new byte[1024];
            // 1015 + 9 = 1024, so the text fills the last nine bytes of the block.
            Encoding.ASCII.GetBytes("123456789").CopyTo(block, 1015);
            xmodem.SendPacket(new PacketEventArgs(1, block));
            // Abort adds no "abort" entry, as the assert on events below shows.
            xmodem.Abort();

            Assert.Equal(new[] { "start" }, events);
            byte[] frame = sent[0];
            // STX for a 1024-byte block, block number 1, and its complement 0xFE (255 - 1).
            Assert.Equal(new byte[] { 0x02, 0x01, 0xFE }, frame.Take(3));
            Assert.Equal(block, frame.Skip(3).Take(1024));
            // The two CRC bytes close the 1029-byte frame, high byte first.
            Assert.Equal(new byte[] { 0x31, 0xC3 }, frame.Skip(1027));
        }

        [Fact]
        public void Nak_asks_for_a_resend_until_the_retry_limit_then_cancels()
        {
            xmodem.SendPacket(new PacketEventArgs(1, new byte[1024]));
            // 0x15 is NAK; each of the first two asks for the block again.
            xmodem.ReceivedFromUart(new byte[] { 0x15 });
            xmodem.ReceivedFromUart(new byte[] { 0x15 });
            Assert.Equal(new[] { "start", "resend", "resend" }, events);

            // A third NAK raises AbortTransmit, and the sender's last frame is two CAN bytes.
            xmodem.ReceivedFromUart(new byte[] { 0x15 });
            Assert.Equal(new[] { "start", "resend", "resend", "abort" }, events);
            Assert.Equal(new byte[] { 0x18, 0x18 }, sent.Last());
        }
    }
}
