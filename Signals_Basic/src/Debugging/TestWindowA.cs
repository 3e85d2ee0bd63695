using System.Drawing;
using System.Windows.Forms;

namespace Signals_Basic.Debugging
{
    /// <summary>
    /// Empty debug window, the companion of TestWindowB.
    /// </summary>
    public class TestWindowA : Form
    {
        public TestWindowA()
        {
            Text = "TestWindowA";
            ClientSize = new Size(300, 300);
        }
    }
}
