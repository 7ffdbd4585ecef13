using System;
using System.Threading;
using System.Windows.Forms;

namespace FangRemote
{
    internal sealed class MainForm : Form
    {
        private readonly EventWaitHandle activateSignal;

        public MainForm(EventWaitHandle activateSignal)
        {
            this.activateSignal = activateSignal;
            Text = "方糖远程";
            new Thread(WaitForActivation) { IsBackground = true }.Start();
        }

        private void WaitForActivation()
        {
            // Program sets the signal once more after Application.Run returns; the form is
            // disposed by then, which ends this loop.
            while (activateSignal.WaitOne() && !IsDisposed)
            {
                // Without a handle, or once disposed, BeginInvoke throws: that signal is passed over.
                try { BeginInvoke((Action)BringBack); } catch (InvalidOperationException) { }
            }
        }

        private void BringBack()
        {
            if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
            Activate();
        }
    }
}
