using System;
using System.Threading;

namespace EVTERA.FileTransmit
{
    /// <summary>
    /// Raw sender without framing or answers: a thread of its own asks for chunk after chunk
    /// (SendNextPacket) until Stop() or Abort(). The pause is the wait between chunks in ms, 0 for
    /// none. Received bytes are not used.
    /// </summary>
    public class BinarySend : IFileTransmit
    {
        private int pause_ms;
        private Thread send_thread;
        private volatile bool b_stop;
        private volatile bool b_abort;

        public event EventHandler StartSend;
        public event EventHandler StartReceive;
        public event EventHandler SendNextPacket;
        public event EventHandler ReSendPacket;
        public event EventHandler AbortTransmit;
        public event EventHandler TransmitTimeOut;
        public event EventHandler EndOfTransmit;
        public event PacketEventHandler ReceivedPacket;
        public event SendToUartEventHandler SendToUartEvent;

        public BinarySend(int pause)
        {
            pause_ms = pause;
        }

        public void Start()
        {
            b_stop = false;
            b_abort = false;
            send_thread = new Thread(send_loop);
            send_thread.IsBackground = true;
            send_thread.Start();
        }

        private void send_loop()
        {
            while (!b_stop && !b_abort)
            {
                EventHandler next = SendNextPacket;
                if (next != null)
                {
                    next(this, EventArgs.Empty);
                }
                if (pause_ms > 0 && !b_stop && !b_abort)
                {
                    Thread.Sleep(pause_ms);
                }
            }
            // An abort ends the thread quietly; only a Stop() counts as a finished transfer.
            EventHandler end = EndOfTransmit;
            if (!b_abort && end != null)
            {
                end(this, EventArgs.Empty);
            }
        }

        public void SendPacket(PacketEventArgs packet)
        {
            SendToUartEventHandler send = SendToUartEvent;
            if (send != null)
            {
                send(this, new SendToUartEventArgs(packet.Packet));
            }
        }

        public void Stop()
        {
            b_stop = true;
        }

        public void Abort()
        {
            b_abort = true;
        }

        public void ReceivedFromUart(byte[] data)
        {
        }
    }
}
