/*
 * Starts the program's entry point on an STA thread and waits for its single window with the
 * expected caption. It then raises a thread exception on that window's thread, expects a second
 * warning form, and closes the warning without disposing the window. Next it minimizes the window,
 * calls the entry point again, and expects the window to return to Normal. All form access goes
 * through Invoke or BeginInvoke because the forms belong to the started thread.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FangRemote.Tests
{
    public class ProgramTests
    {
        private const string Caption = "方糖远程";
        /// <summary>
        /// SpinUntil and Join return false once this passes, so a stuck step fails an assertion
        /// instead of hanging.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        // One method: every start adds a handler to the static Application.ThreadException.
        [Fact]
        public void OneWindowWarnsOnErrorsAndComesBackOnASecondStart()
        {
            MethodInfo main = Assembly.Load("FangRemote").EntryPoint;
            Thread first = new Thread(() => main.Invoke(null, null));
            first.SetApartmentState(ApartmentState.STA);
            first.Start();
            Assert.True(SpinWait.SpinUntil(() => Application.OpenForms.Count == 1 && Application.OpenForms[0].IsHandleCreated, Bound));
            Form window = Application.OpenForms[0];
            Assert.Equal(Caption, window.Text);

            window.BeginInvoke((Action)(() => Application.OnThreadException(new InvalidOperationException("test"))));
            Assert.True(SpinWait.SpinUntil(() => Application.OpenForms.Count == 2, Bound));
            Form warning = Application.OpenForms.Cast<Form>().Single(f => f != window);
            Assert.Equal(Caption, warning.Text);
            warning.BeginInvoke((Action)warning.Close);
            Assert.True(SpinWait.SpinUntil(() => Application.OpenForms.Count == 1, Bound));
            Assert.False(window.IsDisposed);

            // The window must be minimized first so that reaching Normal can only come from the
            // second start.
            Assert.True(SpinWait.SpinUntil(() => State(window, FormWindowState.Minimized) == FormWindowState.Minimized, Bound));
            main.Invoke(null, null);
            Assert.True(SpinWait.SpinUntil(() => State(window, null) == FormWindowState.Normal, Bound));

            window.BeginInvoke((Action)window.Close);
            // Passes only if closing the window lets the first entry-point call return.
            Assert.True(first.Join(Bound));
        }

        /// <summary>
        /// Synchronous Invoke runs on the window's thread; a null set only reads the state.
        /// </summary>
        private static FormWindowState State(Form window, FormWindowState? set) =>
            (FormWindowState)window.Invoke((Func<FormWindowState>)(() =>
            {
                if (set.HasValue) window.WindowState = set.Value;
                return window.WindowState;
            }));
    }
}
