using System;
using System.Windows.Forms;
using Signals_Basic.Forms;
using Xunit;

namespace Signals.Tests
{
    /// <summary>
    /// The break dialog answers with the button the player chose: Hold It leaves the meter as it
    /// is (No), and is not taken for an accident (Cancel).
    /// </summary>
    public class BreakTests
    {
        [Fact]
        public void HoldItAnswersNo()
        {
            using (BreakTimerForm form = new BreakTimerForm(TimeSpan.FromMinutes(5), false))
            {
                form.Shown += delegate { ((Button)form.Controls.Find("holdItButton", true)[0]).PerformClick(); };
                Assert.Equal(DialogResult.No, form.ShowDialog());
            }
        }
    }
}
