using System;
using System.Threading;
using System.Windows.Forms;

namespace Alvorio
{
    static class Program
    {
        /// <summary>
        /// Starts the launcher; while another launcher runs, only signals its named event so it
        /// shows its window, except after a self-update (--atualizado).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (Array.IndexOf(args, "--atualizado") < 0)
            {
                try
                {
                    EventWaitHandle.OpenExisting(@"Local\Alvorio_Launcher_Mostrar").Set();
                    return;
                }
                catch (WaitHandleCannotBeOpenedException) { }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormLauncher());
        }
    }
}
