/*
 * Routes log text, received bytes, status messages and captured images to UI subscribers through
 * static events. Plain log lines, received data and status messages are raised at once on the
 * caller's thread. Request lines and images are queued in lists guarded by one lock. run starts a
 * single thread that drains both queues in arrival order about every 100 ms, raising LogReqStr and
 * NewImgGet for each entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DebugTool;

namespace DebugTool
{
    /// <summary>
    /// One captured image with its timestamp and naming; title holds the bare name while file_name
    /// adds the .bmp extension.
    /// </summary>
    public class Imageitems
    {
        public Bitmap bm;
        public DateTime dateTime;
        public string title;
        public string file_path;
        public string file_name;
    }

    class Commlog
    {
        public static event Delegate_NewImgGet NewImgGet;
        /// <summary>
        /// Queues filled by producer threads and emptied by the drain methods; every access to them
        /// goes through data_locker.
        /// </summary>
        static List<string> logStrLines = new List<string>();
        static List<string> logReqLines = new List<string>();
        static List<byte> logRxDatas = new List<byte>();
        static List<Imageitems> m_imageItems = new List<Imageitems>();
        /// <summary>
        /// One lock shared by all four queues, so a producer of one kind briefly waits while
        /// another kind is being dequeued.
        /// </summary>
        static object data_locker = new object();
        /// <summary>
        /// Set once by run; a non-null value means the drain thread has already been started.
        /// </summary>
        static Thread log_thread = null;
        public static event Delegate_LogStrAdd LogStrAdd;
        public static event Delegate_LogReqStr LogReqStr;
        public static event Delegate_LogRxData LogRxData;
        public static event Delegate_LogRxState LogRxState;

        /// <summary>
        /// Wraps the text in a timestamp and line breaks, then raises LogStrAdd synchronously on
        /// the calling thread; nothing is queued, and with no subscriber the line is dropped.
        /// </summary>
        public static void LogString_Do(string str)
        {
            DateTime dateTime = DateTime.Now;
            string logstr = "\r\n" + dateTime.ToString() + " : " + str + "\r\n";
            if (LogStrAdd != null)
            {
                LogStrAdd(logstr);
            }
        }

        /// <summary>
        /// Only enqueues the timestamped line; the drain thread raises LogReqStr later, so nothing
        /// reaches subscribers until run has been called.
        /// </summary>
        public static void LogReqStr_Do(string str)
        {
            DateTime dateTime = DateTime.Now;
            string logstr = dateTime.ToString() + " : " + str + "\r\n";
            lock (data_locker)
            {
                logReqLines.Add(logstr);
            }
        }

        /// <summary>
        /// Hands the buffer and length straight to subscribers on the caller's thread, without
        /// timestamping or queuing.
        /// </summary>
        public static void LogRxData_Do(Byte[] by_data,int nlen)
        {
            if (LogRxData != null)
            {
                LogRxData(by_data, nlen);
            }
        }

        public static void LogRxState_Do(string msg)
        {
            if (LogRxState != null)
            {
                LogRxState(msg);
            }
        }

        /// <summary>
        /// Queues the image for the drain thread; for filename "shot1", title becomes "shot1" and
        /// file_name "shot1.bmp".
        /// </summary>
        public static void NewImgGet_Do(DateTime dateTime, string file_path, string filename, Bitmap bm)
        {
            Imageitems image_item = new Imageitems();
            image_item.bm = bm;
            image_item.dateTime= dateTime;
            image_item.title = filename;
            image_item.file_path = file_path;
            image_item.file_name = filename + ".bmp";
            lock (data_locker)
            {
                m_imageItems.Add(image_item);
            }
        }

        /// <summary>
        /// Removes and raises one line at a time and returns as soon as the queue is empty; the
        /// event is raised after the lock is released, so a slow handler does not hold up
        /// producers.
        /// </summary>
        private static void task_show_log_str()
        {
            while (true)
            {
                string line = null;
                lock (data_locker)
                {
                    if (logStrLines.Count() > 0)
                    {
                        line = logStrLines.ElementAt(0);
                        logStrLines.RemoveAt(0);
                    }
                }
                // 线程没任务就结束刷新，
                if (line == null)
                {
                    break;
                }
                LogStrAdd(line);
            }
        }

        private static void task_show_req_str()
        {
            while (true)
            {
                string line = null;
                lock (data_locker)
                {
                    if (logReqLines.Count() > 0)
                    {
                        line = logReqLines.ElementAt(0);
                        logReqLines.RemoveAt(0);
                    }
                }
                // 线程没任务就结束刷新，
                if (line == null)
                {
                    break;
                }
                LogReqStr(line);
            }
        }


        /// <summary>
        /// Unlike the line drains, takes every buffered byte at once and raises one event with the
        /// combined array and its length.
        /// </summary>
        private static void task_show_rx_data()
        {
            while (true)
            {
                byte[] data = null;
                lock (data_locker)
                {
                    if (logRxDatas.Count() > 0)
                    {
                        data = logRxDatas.ToArray();
                        logRxDatas.Clear();
                    }
                }
                // 线程没任务就结束刷新，
                if (data == null)
                {
                    break;
                }
                LogRxData(data, data.Length);
            }
        }
        private static void task_show_img()
        {
            while (true)
            {
                Imageitems image_item = null;
                lock (data_locker)
                {
                    if (m_imageItems.Count() > 0)
                    {
                        image_item = m_imageItems.ElementAt(0);
                        m_imageItems.RemoveAt(0);
                    }
                }
                // 线程没任务就结束刷新，
                if (image_item == null)
                {
                    break;
                }
                // Always passes false as b_import for images that came through NewImgGet_Do.
                NewImgGet(image_item, false);
            }
        }
        /// <summary>
        /// Loops forever: it empties the request-line queue, then the image queue, then sleeps 100
        /// ms. Queued items therefore reach subscribers within roughly that delay plus handler
        /// time.
        /// </summary>
        private static void task_main()
        {
            while (true)
            {
                task_show_req_str();
                task_show_img();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Starts the drain thread on the first call; later calls do nothing while log_thread is
        /// set.
        /// </summary>
        public static void run()
        {
            if (log_thread == null)
            {
                log_thread = new Thread(task_main);
                log_thread.Start();
            }
        }

    }
}
