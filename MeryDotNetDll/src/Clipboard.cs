using System;
using System.Windows.Forms;

namespace Mery.DotNetDll
{
    /// <summary>
    /// Puts text on the clipboard; box text carries the MSDEVColumnSelect mark, so the editor
    /// pastes it as a box.
    /// </summary>
    public class Clipboard
    {
        private const string ColumnSelectFormat = "MSDEVColumnSelect";

        public void SetText(string text, bool box)
        {
            DataObject data = new DataObject();
            data.SetData(DataFormats.UnicodeText, text);
            if (box)
            {
                data.SetData(ColumnSelectFormat, string.Empty);
            }
            System.Windows.Forms.Clipboard.SetDataObject(data, true);
        }
    }
}
