/*
 * Declares click callbacks for the two operator button classes; each passes the clicked button.
 */
using RenviRen.UI;

namespace RenviRen.UI
{
    public delegate void CommOperatorButton2Click(CommOperatorButton2 sender);
    public delegate void CommOperatorButtonClick(CommOperatorButton sender);
}
