using System;
using System.Windows.Forms;

namespace ini032818
{
    /// <summary>
    /// The process lives for as long as the Ticket form; all the work runs from that form's Load
    /// event.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Ticket());
        }
    }
}
