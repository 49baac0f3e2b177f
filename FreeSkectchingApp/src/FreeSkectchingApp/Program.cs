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
            // The form connects to the server (its ServerIP setting) at Login > Signin, so it
            // starts whether or not the server is reachable.
            Application.Run(new SketchingForm());
        }
    }
}
