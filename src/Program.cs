using System;
using System.Windows.Forms;

namespace MotorAccess
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            FormConsol frm = new FormConsol();
            PackResolve.frmMain = frm;
            Application.Run(frm);
        }
    }
}
