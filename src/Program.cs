/*
 * Runs the single main-menu form as the application's message loop.
 */
using System;
using System.Windows.Forms;

namespace LORROLIO
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(LORROLIO.Forms.MainMenuForm.getInstance());
        }
    }
}
