/*
 * Shows an empty fixed tool window built by the designer code.
 */
using System.Windows.Forms;

namespace Signals_Basic.Debugging
{
    public partial class TestWindowB : Form
    {
        public TestWindowB()
        {
            InitializeComponent();
        }
    }
}
