using System;
using System.Windows.Forms;

namespace EodPgm {
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() {
            // Visual styles must be enabled before any control is created, so this stays ahead of
            // the form being built.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new EodPgmForm());
        }
    }
}
