using System.Drawing;

namespace CydeRex.Store.Biz
{
    /// <summary>
    /// A line for the POS monitor, which is the program's console.
    /// </summary>
    public class PosMonitorMessage
    {
        public PosMonitorMessage(string text, Color foreColor, Color backColor)
        {
            Text = text;
            ForeColor = foreColor;
            BackColor = backColor;
        }

        public string Text { get; set; }

        public Color ForeColor { get; set; }

        public Color BackColor { get; set; }

        public bool IsError { get; set; }

        public bool SignalRefresh { get; set; }
    }
}
