/*
 * Empty form; it holds only its designer layout.
 */
using System.Windows.Forms;

namespace Signals_Basic.Forms
{
	public partial class ConfigNetForm : Form
	{
        
        public ConfigNetForm()
        {
            InitializeComponent();

        }


    }
}
