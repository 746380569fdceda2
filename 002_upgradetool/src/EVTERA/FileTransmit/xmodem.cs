using System;
using System.Threading;

namespace EVTERA.FileTransmit
{
    /// <summary>
    /// XMODEM sender. The caller numbers and pads the packets and answers the events; this class
    /// frames them (SOH for 128-byte blocks, STX for 1024-byte ones, block number, its complement,
    /// data, CRC16 high byte first or 8-bit sum) and follows the receiver's answers, which arrive
    /// only through ReceivedFromUart. Start() only arms the sender, so every event comes later,
    /// from ReceivedFromUart or from the answer timer.
    /// </summary>
    public class XModem : IFileTransmit
    {
        private const byte SOH = 0x01;
        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;
        private const byte KEY_C = 0x43;

        /// <summary>
        /// How long the sender waits for the request or for the answer to a packet or EOT.
        /// </summary>
        private const int ANSWER_TIMEOUT_MS = 10000;

        private int retry_max;
        private int retry_count;
        private XmodemSendStage send_stage;
        private XModemCheckMode check_mode;
        private bool b_running;
        private Timer answer_timer;
        private readonly object sync = new object();

        public event EventHandler StartSend;
        public event EventHandler StartReceive;
        public event EventHandler SendNextPacket;
        public event EventHandler ReSendPacket;
        public event EventHandler AbortTransmit;
        public event EventHandler TransmitTimeOut;
        public event EventHandler EndOfTransmit;
        public event PacketEventHandler ReceivedPacket;
        public event SendToUartEventHandler SendToUartEvent;

        /// <summary>
        /// Only sending is done; retry is how many NAKs in a row one packet (or the EOT) may get
        /// before the transfer is given up.
        /// </summary>
        public XModem(TransmitMode mode, XModemType type, int retry)
        {
            retry_max = retry;
            answer_timer = new Timer(answer_timer_elapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            lock (sync)
            {
                send_stage = XmodemSendStage.WaitReceiveRequest;
                retry_count = 0;
                b_running = true;
                answer_timer.Change(ANSWER_TIMEOUT_MS, Timeout.Infinite);
            }
        }

        public void SendPacket(PacketEventArgs packet)
        {
            lock (sync)
            {
                byte[] data = packet.Packet;
                int check_len = (check_mode == XModemCheckMode.CRC16) ? 2 : 1;
                byte[] frame = new byte[3 + data.Length + check_len];

                frame[0] = (data.Length > 128) ? STX : SOH;
                frame[1] = (byte)packet.PacketNo;
                frame[2] = (byte)~packet.PacketNo;
                Buffer.BlockCopy(data, 0, frame, 3, data.Length);
                if (check_mode == XModemCheckMode.CRC16)
                {
                    ushort crc = crc16_xmodem(data);
                    frame[3 + data.Length] = (byte)(crc >> 8);
                    frame[4 + data.Length] = (byte)crc;
                }
                else
                {
                    byte sum = 0;
                    foreach (byte b in data)
                    {
                        sum += b;
                    }
                    frame[3 + data.Length] = sum;
                }
                send_to_uart(frame);
                answer_timer.Change(ANSWER_TIMEOUT_MS, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Called by the caller when the data is out: sends EOT, whose ACK ends the transfer.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                send_stage = XmodemSendStage.WaitReceiveAnswerEndTransmit;
                retry_count = 0;
                send_to_uart(new byte[] { EOT });
                answer_timer.Change(ANSWER_TIMEOUT_MS, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Cancels on the caller's request: tells the receiver (CAN CAN) and raises nothing.
        /// </summary>
        public void Abort()
        {
            lock (sync)
            {
                if (b_running)
                {
                    end_transmit();
                    send_to_uart(new byte[] { CAN, CAN });
                }
            }
        }

        public void ReceivedFromUart(byte[] data)
        {
            lock (sync)
            {
                foreach (byte b in data)
                {
                    if (!b_running)
                    {
                        return;
                    }
                    XmodemMessageType msg;
                    if (b == KEY_C) msg = XmodemMessageType.KEY_C;
                    else if (b == ACK) msg = XmodemMessageType.ACK;
                    else if (b == NAK) msg = XmodemMessageType.NAK;
                    else if (b == CAN) msg = XmodemMessageType.CAN;
                    else continue;  // text or noise on the line

                    if (msg == XmodemMessageType.CAN)
                    {
                        end_transmit();
                        raise(AbortTransmit);
                        continue;
                    }
                    switch (send_stage)
                    {
                        case XmodemSendStage.WaitReceiveRequest:
                            // 'C' asks for CRC16, NAK for the 8-bit sum.
                            if (msg == XmodemMessageType.KEY_C || msg == XmodemMessageType.NAK)
                            {
                                check_mode = (msg == XmodemMessageType.KEY_C) ? XModemCheckMode.CRC16 : XModemCheckMode.CheckSum;
                                send_stage = XmodemSendStage.PacketSending;
                                retry_count = 0;
                                raise(StartSend);
                            }
                            break;
                        case XmodemSendStage.PacketSending:
                            // Further 'C' requests that were already on the line are ignored.
                            if (msg == XmodemMessageType.ACK)
                            {
                                retry_count = 0;
                                raise(SendNextPacket);
                            }
                            else if (msg == XmodemMessageType.NAK)
                            {
                                if (++retry_count > retry_max)
                                {
                                    give_up();
                                }
                                else
                                {
                                    raise(ReSendPacket);
                                }
                            }
                            break;
                        case XmodemSendStage.WaitReceiveAnswerEndTransmit:
                            if (msg == XmodemMessageType.ACK)
                            {
                                end_transmit();
                                raise(EndOfTransmit);
                            }
                            else if (msg == XmodemMessageType.NAK)
                            {
                                if (++retry_count > retry_max)
                                {
                                    give_up();
                                }
                                else
                                {
                                    send_to_uart(new byte[] { EOT });
                                    answer_timer.Change(ANSWER_TIMEOUT_MS, Timeout.Infinite);
                                }
                            }
                            break;
                    }
                }
            }
        }

        private void answer_timer_elapsed(object state)
        {
            lock (sync)
            {
                if (b_running)
                {
                    end_transmit();
                    raise(TransmitTimeOut);
                }
            }
        }

        /// <summary>
        /// Too many NAKs: cancels the receiver too and reports the abort.
        /// </summary>
        private void give_up()
        {
            end_transmit();
            send_to_uart(new byte[] { CAN, CAN });
            raise(AbortTransmit);
        }

        private void end_transmit()
        {
            b_running = false;
            answer_timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void send_to_uart(byte[] data)
        {
            SendToUartEventHandler send = SendToUartEvent;
            if (send != null)
            {
                send(this, new SendToUartEventArgs(data));
            }
        }

        /// <summary>
        /// CRC16-XMODEM: polynomial 0x1021, start value 0, no reflection, no final XOR.
        /// </summary>
        private static ushort crc16_xmodem(byte[] data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                }
            }
            return crc;
        }
    }
}
