/*
 * Declares the delegate that carries one new log message string.
 */
using System;
using System.Windows.Forms;

namespace UiLog
{
    public delegate void NewLogReceived(String msg);
}
