/*
 * Inserts the same typed character or IME string on every row of a zero-width box selection, then
 * moves the box right past the inserted text. The text is built here, put on the clipboard and
 * pasted at the top row of the box. Alt pressed while the left mouse button is held switches an
 * existing selection to a box selection. The char and IME handlers return true only when the
 * insertion ran.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Mery.DotNetLib;

namespace Mery.DotNetDll
{
    public class DllInstance : DllInstanceBase
    {
        // Functions
        private bool InsertColumn(IntPtr hWnd, char ch)
        {
            // Control characters such as Enter or Backspace return false without touching the
            // selection.
            if (char.IsControl(ch))
                return false;

            return this.InsertColumn(hWnd, ch.ToString());
        }

        private bool InsertColumn(IntPtr hWnd, string text)
        {
            Editor editor = new Editor(hWnd);
            Editor.Point selStart = editor.GetSelStart(true);
            Editor.Point selEnd = editor.GetSelEnd(true);

            // Only a box selection whose start and end share a column qualifies; for example,
            // column 5 from row 2 to row 4 covers three rows.
            if (editor.GetSelType() == Editor.SEL_TYPE.BOX && selStart.x == selEnd.x)
            {
                // 矩形選択
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Loops |y difference|+1 times; for rows 2 to 4, i goes 2, 1, 0 and builds
                // "a\na\na" with no trailing newline.
                for (int i = Math.Abs(selStart.y - selEnd.y); i >= 0; i--)
                {
                    sb.Append(text);
                    if (i > 0)
                        sb.Append('\n');
                }

                // クリップボードを使って貼り付ける
                Clipboard clipboard = new Clipboard();
                clipboard.SetText(sb.ToString(), true);

                // 保存していた矩形選択範囲の一番上の行頭にキャレット移動して
                editor.SetCaretPos(new Editor.Point(selStart.x, Math.Min(selStart.y, selEnd.y)), true);

                // 貼り付けて
                editor.ExecCommand(Editor.COMMAND_ID.MEID_EDIT_PASTE);

                // 矩形選択の範囲を前回の位置からずらして設定する
                selStart.x += text.Length;
                // Both ends move right by the inserted length, so a one-character insert at column
                // 5 leaves the box at column 6, ready for the next keystroke.
                selEnd.x += text.Length;
                editor.Select(selStart, selEnd, true, true);

                return true;
            }

            return false;
        }

        // Interface
        public void GetName(out string name)
        {
            name = "列一括挿入";
        }

        public void GetVersion(out string version)
        {
            version = "ver 1.0.0";
        }

        public bool OnKeyDown(IntPtr hWnd, int keycode, int repeat, bool previous)
        {
            return false;
        }

        public bool OnChar(IntPtr hWnd, char ch, int repeat, bool alt, bool previous, bool convert)
        {
            return this.InsertColumn(hWnd, ch);
        }

        public bool OnImeChar(IntPtr hWnd, string input)
        {
            return this.InsertColumn(hWnd, input);
        }

        public bool OnSysKeyDown(IntPtr hWnd, int keycode, int repeat, bool alt, bool previous)
        {
            // Alt, checked together with a held left button.
            if (keycode == (int)Keys.Menu && (Control.MouseButtons & MouseButtons.Left) != 0)
            {
                // Alt を押しながらマウスで左クリックしたら強制的にブロック選択に切り替える
                Editor editor = new Editor(hWnd);
                if (editor.GetSelType() != Editor.SEL_TYPE.BOX)
                {
                    // Reselects the same endpoints so the current selection becomes a box
                    // selection.
                    editor.Select(editor.GetSelStart(true), editor.GetSelEnd(true), true, true);
                }
            }

            // Returns false even after switching modes, so the key is not reported as handled.
            return false;
        }
    }
}
