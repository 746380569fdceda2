// The rules DebugTool's jobs rest on: the frame receive machine and unpacking.
using System.Collections.Generic;
using System.Text;
using DebugTool;
using Xunit;
using Result = DebugTool.CommProtocol.RxMachineResult;

namespace Tests
{
    /// <summary>
    /// Each test makes its own CommProtocol, so no receive state carries over from one test to the
    /// next.
    /// </summary>
    public class CommProtocolTests
    {
        /// <summary>Feeds the bytes one by one; gives the results and what the last byte returned.</summary>
        static byte[] Feed(CommProtocol proto, byte[] bytes, List<Result> results)
        {
            byte[] ret = null;
            foreach (byte b in bytes)
            {
                // The result is passed by ref, so it is reset to ErrorData before each byte; a
                // byte the machine left unset would show up as ErrorData in results.
                Result result = Result.ErrorData;
                ret = proto.rx_machine(b, ref result);
                results.Add(result);
            }
            // Only the last byte's return value is kept, because each call overwrites ret.
            return ret;
        }

        /// <summary>
        /// Short form: STX 0x02, then the payload length 3 as two little-endian bytes, then "abc",
        /// then the 16-bit byte sum 0x61+0x62+0x63 = 0x126 sent low byte first as 0x26 0x01, then
        /// ETX 0x03.
        /// </summary>
        static readonly byte[] abc_short = { 0x02, 0x03, 0x00, 0x61, 0x62, 0x63, 0x26, 0x01, 0x03 };
        /// <summary>
        /// Long form: after STX, 0xFF 0xFF marks a four-byte little-endian length, here 3. Payload,
        /// sum and ETX are the same as in the short form.
        /// </summary>
        static readonly byte[] abc_long = { 0x02, 0xFF, 0xFF, 0x03, 0x00, 0x00, 0x00, 0x61, 0x62, 0x63, 0x26, 0x01, 0x03 };

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Frame_with_either_length_form_is_received_and_unpacked(bool long_form)
        {
            byte[] frame = long_form ? abc_long : abc_short;
            CommProtocol proto = new CommProtocol();
            List<Result> results = new List<Result>();
            byte[] ret = Feed(proto, frame, results);

            Assert.Equal(Result.STX, results[0]);
            // Every byte between the start byte and the last must report ValidData, the length and
            // sum bytes included.
            Assert.All(results.GetRange(1, frame.Length - 2), r => Assert.Equal(Result.ValidData, r));
            Assert.Equal(Result.Frame_ok, results[frame.Length - 1]);
            // On Frame_ok the machine hands back the whole frame with header and trailer, and
            // Unpack_frame then cuts it down to the payload.
            Assert.Equal(frame, ret);
            Assert.Equal(Encoding.ASCII.GetBytes("abc"), proto.Unpack_frame(ret, ret.Length));
        }

        /// <summary>
        /// The overhead is 6 bytes in the short form (STX, two length bytes, two sum bytes, ETX)
        /// and 10 in the long form, so each length makes the whole frame reach its limit. The error
        /// is expected on the byte after the length field.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x02, 0xFA, 0x9F, 0x00 })]                                // 40954 + 6 reaches 40960
        [InlineData(new byte[] { 0x02, 0xFF, 0xFF, 0xF6, 0xFF, 0x4F, 0x00, 0x00 })]       // 5 MiB - 10, + 10 reaches 5 MiB
        [InlineData(new byte[] { 0x02, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x80, 0x00 })]       // bit 31 set
        public void Length_past_the_limit_is_a_frame_error(byte[] head)
        {
            CommProtocol proto = new CommProtocol();
            List<Result> results = new List<Result>();
            byte[] ret = Feed(proto, head, results);

            Assert.Equal(Result.Frame_Error, results[head.Length - 1]);
            // On the error the machine returns the bytes taken so far, which here is all of the
            // head.
            Assert.Equal(head, ret);
            // the machine waits for a new start byte again
            Feed(proto, new byte[] { 0x02 }, results);
            Assert.Equal(Result.STX, results[head.Length]);
        }

        [Fact]
        public void Timeout_drops_a_partial_frame()
        {
            CommProtocol proto = new CommProtocol();
            Feed(proto, new byte[] { 0x02, 0x05, 0x00, 0x61 }, new List<Result>());

            // The test expects that 60000 ms has not yet passed since the last byte, so the
            // partial frame stays. With 0 it is handed back and dropped, and a second call then
            // finds nothing.
            Assert.Null(proto.rx_machine_timeout(60000));
            Assert.Equal(new byte[] { 0x02, 0x05, 0x00, 0x61 }, proto.rx_machine_timeout(0));
            Assert.Null(proto.rx_machine_timeout(0));
            List<Result> results = new List<Result>();
            // A whole frame then parses from its start byte, which shows the drop left the machine
            // ready for a new frame.
            Feed(proto, abc_short, results);
            Assert.Equal(Result.Frame_ok, results[abc_short.Length - 1]);
        }

        /// <summary>
        /// Index 8 is the ETX, index 1 the low length byte (3 becomes 4) and index 6 the low sum
        /// byte (0x26 becomes 0x27). Any one of these changes alone makes Unpack_frame return null.
        /// </summary>
        [Theory]
        [InlineData(8, 0x04)]   // ETX
        [InlineData(1, 0x04)]   // length
        [InlineData(6, 0x27)]   // sum
        public void Unpack_refuses_a_wrong_etx_length_or_sum(int index, byte value)
        {
            // The frame is cloned so that the shared static array stays intact for the other
            // tests.
            byte[] frame = (byte[])abc_short.Clone();
            frame[index] = value;
            Assert.Null(new CommProtocol().Unpack_frame(frame, frame.Length));
        }
    }
}
