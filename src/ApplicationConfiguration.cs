using System.Windows.Forms;

namespace FangRemote
{
    /// <summary>
    /// Newer .NET generates this class from the project; net48 has no such generator.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
