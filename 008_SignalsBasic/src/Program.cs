using System;
using System.Windows.Forms;

namespace Signals_Basic
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Main());
        }
    }
}
