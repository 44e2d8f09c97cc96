/*
 * Runs the LI_Communicator window as the application's main form, with visual styles enabled.
 */
using System;
using System.Windows.Forms;

namespace LI_Communicator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new LI_Communicator());
        }
    }
}
