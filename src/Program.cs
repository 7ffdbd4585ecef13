/*
 * Keeps the desktop shell to one instance per session name. The first process owns a named mutex
 * and passes an auto-reset activation event to MainForm. A later launch only signals that event
 * and exits. Unhandled UI-thread and domain exceptions are reported in a warning box.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace FangRemote
{
    internal static class Program
    {
        private const string MutexName = "FangRemoteDesktopShell_SingleInstance";
        private const string ActivateEventName = "FangRemoteDesktopShell_Activate";

        [STAThread]
        private static void Main()
        {
            ApplicationConfiguration.Initialize();
            // CatchException routes UI-thread exceptions to ThreadException, so the message loop
            // keeps running after one.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (_, e) => ShowFatal(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (_, e) => {
                if (e.ExceptionObject is Exception ex) ShowFatal(ex);
            };

            using Mutex singleInstance = new Mutex(true, MutexName, out bool createdNew);
            // createdNew is false when another process already owns the named mutex.
            if (!createdNew)
            {
                SignalRunningInstance();
                return;
            }

            using EventWaitHandle activateSignal = new EventWaitHandle(false, EventResetMode.AutoReset, ActivateEventName);
            try
            {
                Application.Run(new MainForm(activateSignal));
            }
            finally
            {
                // Each cleanup step is wrapped on its own, so a failure in one does not skip the
                // other.
                try { activateSignal.Set(); } catch { }
                try { singleInstance.ReleaseMutex(); } catch { }
            }
        }

        private static void SignalRunningInstance()
        {
            // Retries up to 25 times, 120 ms apart (about 3 seconds), because the first instance
            // may own the mutex before it has created the event.
            for (int i = 0; i < 25; i++)
            {
                try
                {
                    if (EventWaitHandle.TryOpenExisting(ActivateEventName, out EventWaitHandle signal))
                    {
                        using (signal) signal.Set();
                        return;
                    }
                }
                catch { }
                Thread.Sleep(120);
            }
        }

        private static void ShowFatal(Exception ex)
        {
            try
            {
                // Any failure while showing the box is swallowed, so the handler itself cannot
                // throw again.
                MessageBox.Show(
                    $"方糖远程遇到了一个未预期的错误，程序仍会尽量继续运行。\n\n错误信息：{ex.Message}\n\n如果界面无法使用，请重新启动方糖远程。",
                    "方糖远程",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            catch { }
        }
    }
}
