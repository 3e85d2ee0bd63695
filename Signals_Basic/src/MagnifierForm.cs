using System.Windows.Forms;

namespace Signals_Basic
{
    /// <summary>
    /// The magnifier window; Main only keeps a reference to it and lets it go when the session
    /// ends.
    /// </summary>
    public class MagnifierForm : Form
    {
    }
}
