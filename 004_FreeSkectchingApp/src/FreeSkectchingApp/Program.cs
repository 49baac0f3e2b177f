using System;
using System.Windows.Forms;

namespace FreeSkectchingApp
{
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
            // Creating the form also starts the network connection, so the server must be
            // reachable from the start.
            Application.Run(new SketchingForm());
        }
    }
}
