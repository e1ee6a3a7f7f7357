/*
 * Checks the Editor calls beyond plain text access: find, replace, case and width conversion,
 * regex helpers, modes, documents and files, editor facts, the status line, docked bars and status
 * bar panes. Each case starts from a fresh EditorWindow made by Support.NewEditor. Sel joins the
 * logical selection start and end as x,y-x,y, with x the column and y the line. DocksBars reads a
 * window style back through GetWindowLongW, and AddsStatusBarPanes hands a PaneCallback function
 * pointer to a status bar pane.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Mery.DotNetLib;
using StandIn;
using Xunit;
using C = Mery.DotNetLib.Editor.CONVERT_FLAG;
using F = Mery.DotNetLib.Editor.FIND_FLAG;

namespace Tests
{
    public class EditorServiceTests
    {
        EditorWindow window;

        [DllImport("User32.dll")]
        static extern uint GetWindowLongW(IntPtr hWnd, int index);

        /// <summary>
        /// Shape the pane callback is called with; Winapi selects the platform's default calling
        /// convention for the function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        delegate void PaneCallback(IntPtr hWnd, uint msg, uint wParam, int lParam);

        static string Sel(Editor editor)
        {
            return editor.GetSelStart(true) + "-" + editor.GetSelEnd(true);
        }

        [Fact]
        public void Finds()
        {
            Editor editor = Support.NewEditor(out window, "Cat cat catalog\ndog");
            // A case-sensitive forward search from 0,0 skips Cat and selects cat at columns 4 to
            // 7.
            Assert.True(editor.Find("cat", F.NEXT | F.MATCH_CASE));
            Assert.Equal("4,0-7,0", Sel(editor));
            // The only later cat is inside catalog, which ONLY_WORD rejects, so the search fails
            // and the selection stays at 4,0-7,0.
            Assert.False(editor.Find("cat", F.NEXT | F.ONLY_WORD));
            Assert.Equal("4,0-7,0", Sel(editor));
            // AROUND wraps to the start, and without MATCH_CASE the word Cat at 0 to 3 counts.
            Assert.True(editor.Find("cat", F.NEXT | F.ONLY_WORD | F.AROUND));
            Assert.Equal("0,0-3,0", Sel(editor));
            // Without NEXT the search runs backward, and from 0,0 nothing precedes; with AROUND it
            // wraps to the last match, the cat in catalog at 8 to 11.
            Assert.False(editor.Find("cat", 0));
            Assert.True(editor.Find("cat", F.AROUND));
            Assert.Equal("8,0-11,0", Sel(editor));
            // Searching backward again from 8,0 finds the cat at 4 to 7.
            Assert.True(editor.Find("cat", 0));
            Assert.Equal("4,0-7,0", Sel(editor));
            Assert.True(editor.Find("d.g", F.NEXT | F.REG_EXP));
            Assert.Equal("0,1-3,1", Sel(editor));
            Assert.False(editor.Find("zebra", F.NEXT | F.AROUND));
        }

        [Fact]
        public void Replaces()
        {
            Editor editor = Support.NewEditor(out window, "a1 a2 a3");
            // Without REPLACE_ALL only the first a changes, and without REG_EXP the $ is inserted
            // literally.
            Assert.True(editor.Replace("a", "$", F.MATCH_CASE));
            Assert.Equal("$1 a2 a3", editor.GetText());
            // The first a is already gone, so only a2 and a3 match, and $1 brings back each
            // captured digit.
            Assert.True(editor.Replace(@"a(\d)", "<$1>", F.REPLACE_ALL | F.REG_EXP));
            Assert.Equal("$1 <2> <3>", editor.GetText());
            editor.SetSelLogical(0, 0, 6, 0);
            // REPLACE_SEL_ONLY limits the change to 0,0-6,0, which holds the < at index 3 but not
            // the one at index 7.
            Assert.True(editor.Replace("<", "(", F.REPLACE_ALL | F.REPLACE_SEL_ONLY));
            Assert.Equal("$1 (2> <3>", editor.GetText());
            Assert.False(editor.Replace("q", "r", F.REPLACE_ALL));
        }

        [Fact]
        public void Converts()
        {
            Editor editor = Support.NewEditor(out window, "hello World");
            Assert.True(editor.Convert((uint)(C.SELECT_ALL | C.MAKE_UPPER)));
            Assert.Equal("HELLO WORLD", editor.GetText());
            Assert.True(editor.Convert((uint)(C.SELECT_ALL | C.CAPITALIZE)));
            Assert.Equal("Hello World", editor.GetText());
            editor.SetSelLogical(0, 0, 5, 0);
            // Only the selected hello becomes full width; the next MAKE_LOWER has no SELECT_ALL
            // and changes just those five characters, so the selection still covers them.
            Assert.True(editor.Convert((uint)C.HAN_TO_ZEN));
            Assert.Equal("Ｈｅｌｌｏ World", editor.GetText());
            Assert.True(editor.Convert((uint)C.MAKE_LOWER));
            Assert.Equal("ｈｅｌｌｏ World", editor.GetText());
            Assert.True(editor.Convert((uint)(C.SELECT_ALL | C.ZEN_TO_HAN)));
            Assert.Equal("hello World", editor.GetText());
        }

        [Fact]
        public void MatchesAndFindsRegex()
        {
            Editor editor = Support.NewEditor(out window);
            // The result is the whole input with the match replaced, not the match alone.
            Editor.MatchRegexResult match = editor.MatchRegex("abc123", @"\d+", "<$0>", 0);
            Assert.True(match.hasMatch);
            Assert.Equal("abc<123>", match.result);
            Assert.False(editor.MatchRegex("abc", @"\d", "x", 0).hasMatch);
            // A 1501-character input and a 5000-character replacement both come back whole.
            string longText = new string('a', 1500) + "1";
            Assert.Equal(new string('a', 1500) + "2", editor.MatchRegex(longText, @"\d", "2", 0).result);
            Assert.Equal(new string('b', 5000), editor.MatchRegex("1", @"\d", new string('b', 5000), 0).result);

            // Starting at index 2 skips 12; the hit 34 spans 4 to 6, and the next search would
            // start at 6.
            Editor.FindRegexResult found = editor.FindRegex("12cd34", 2, @"\d+", 0);
            Assert.True(found.hasHit);
            Assert.Equal(new[] { 4, 6, 6 }, new[] { found.start, found.end, found.next });
            Assert.False(editor.FindRegex("abc", @"\d", 0).hasHit);
        }

        [Fact]
        public void SetsModes()
        {
            Editor editor = Support.NewEditor(out window);
            Assert.Equal(window.Modes, editor.EnumConfig());
            editor.SetMode("C#");
            // An unknown mode name is ignored, so C# stays the mode.
            editor.SetMode("no such mode");
            Assert.Equal("C#", editor.GetMode());
        }

        [Fact]
        public void HandlesFilesAndDocuments()
        {
            Editor editor = Support.NewEditor(out window);
            string first = Path.GetTempFileName(), second = Path.GetTempFileName();
            File.WriteAllText(first, "one\r\ntwo");
            // With false the file replaces the current document, and its CRLF comes back as a
            // single newline.
            Assert.True(editor.LoadFile(first, false));
            Assert.Equal(first, editor.GetDocumentPath());
            Assert.Equal("one\ntwo", editor.GetText());
            Assert.False(editor.LoadFile(first + ".missing", false));

            // New adds a second document at index 1 and makes it active.
            IntPtr created = editor.New();
            Assert.Equal(2, editor.GetDocumentCount());
            Assert.Equal(1, editor.GetActiveDocumentIndex());
            Assert.Equal(created, editor.GetActiveDocument());
            Assert.Equal(1, editor.GetDocumentIndex(created));
            editor.SetText("new");
            Assert.True(editor.SaveFile(second));
            Assert.Equal("new", File.ReadAllText(second));
            editor.InsertString("!");
            // SaveDocument writes to the path last given to SaveFile and clears the modified flag.
            editor.SaveDocument();
            Assert.Equal("new!", File.ReadAllText(second));
            Assert.False(editor.GetModified());

            editor.SetActiveDocument(0);
            Assert.Equal("one\ntwo", editor.GetText());
            editor.SetActiveDocument(created);
            Assert.Equal(second, editor.GetDocumentPath());
            // Closes the active second document, so document 0 becomes active again.
            editor.CloseDocument();
            Assert.Equal(1, editor.GetDocumentCount());
            Assert.Equal(editor.GetDocument(0), editor.GetActiveDocument());
            // With true the file opens in a new document, bringing the count back to 2.
            Assert.True(editor.LoadFile(second, true));
            Assert.Equal(2, editor.GetDocumentCount());

            Assert.False(editor.IsCombined());
            editor.SetCombied(true);
            Assert.True(editor.IsCombined());
        }

        [Fact]
        public void GivesEditorInformation()
        {
            Editor editor = Support.NewEditor(out window);
            Bridge bridge = Support.Recorder(window);
            Assert.Equal(window.Font.Name, editor.GetFontName());
            Assert.Equal(window.Font.GdiCharSet.ToString(), editor.GetCharset());
            Assert.Equal(10, editor.GetFontSize());
            Assert.Equal(EditorWindow.LineMargin, editor.GetMargin());
            Assert.Equal(EditorWindow.Version, editor.GetVersion());
            Assert.Equal(1, editor.IsCharHalfOrFull('a'));
            Assert.Equal(2, editor.IsCharHalfOrFull('あ'));
            // The recorder plug-in's instance gets MEID_MY_PLUGINS as its command id.
            Assert.Equal((uint)Editor.COMMAND_ID.MEID_MY_PLUGINS, editor.GetCmdID(bridge.Plugin.Instance));
            // Putting text on the clipboard makes paste enabled.
            Clipboard.SetText("x");
            bool check;
            Assert.True(editor.QueryStatus((uint)Editor.COMMAND_ID.MEID_EDIT_PASTE, out check));
            editor.SetRedraw(false);
            editor.SetText("hidden");
            // SetRedraw(false) stays in force across SetText.
            Assert.False(window.Redraw);
        }

        [Fact]
        public void KeepsTheStatusLine()
        {
            Editor editor = Support.NewEditor(out window);
            editor.SetStatus("ready");
            Assert.Equal("ready", editor.GetStatus());
            string longStatus = new string('s', 1500);
            // A 1500-character status round-trips unchanged.
            editor.SetStatus(longStatus);
            Assert.Equal(longStatus, editor.GetStatus());
        }

        [Fact]
        public void DocksBars()
        {
            Editor editor = Support.NewEditor(out window);
            window.Show();
            Form child = new Form(), popup = new Form();
            int childBar = editor.CustomBarOpen(child, "Child", Editor.BAR_POS.LEFT);
            Assert.True(childBar > 0);
            // Index -16 reads the window style (GWL_STYLE) that CustomBarOpen gave a bar opened
            // with the default last argument.
            Assert.Equal(0x46000000u, GetWindowLongW(child.Handle, -16));
            // Passing false as the last argument gives a different style from the bar above.
            Assert.True(editor.CustomBarOpen(popup, "Popup", Editor.BAR_POS.RIGHT, false) > 0);
            Assert.Equal(0x06000000u, GetWindowLongW(popup.Handle, -16));
            Panel panel = new Panel();
            Assert.True(editor.CustomBarOpen(panel, "Panel", Editor.BAR_POS.BOTTOM) > 0);
            // Bars become children of the editor window, docked to the side their BAR_POS names,
            // and a Panel works as well as a Form.
            Assert.True(child.Visible && child.Parent == window && child.Dock == DockStyle.Left && panel.Dock == DockStyle.Bottom);
            editor.CustomBarClose(childBar);
            Assert.Null(child.Parent);

            Panel tools = new Panel();
            // A toolbar opened with false stays hidden until ToolBarShow, which docks it at the
            // top.
            int toolBar = editor.ToolBarOpen(tools, 0, false);
            Assert.False(tools.Visible);
            Assert.True(editor.ToolBarShow(toolBar, true));
            Assert.True(tools.Visible && tools.Dock == DockStyle.Top);
            Assert.True(editor.ToolBarClose(toolBar));
            // Closing the same toolbar a second time returns false.
            Assert.False(editor.ToolBarClose(toolBar));
            window.Close();
        }

        [Fact]
        public void AddsStatusBarPanes()
        {
            Editor editor = Support.NewEditor(out window);
            Assert.True(AdvancedStatusBar.IsEnable(window.Handle));
            AdvancedStatusBar.Pane pane = AdvancedStatusBar.AddPane(window.Handle, 50);
            Assert.True(pane.Enable);
            pane.SetText("x");
            AdvancedStatusBar.GetPane(window.Handle, pane.PaneID).SetText("y");
            Assert.Equal("y", window.Panes[pane.PaneID].Label.Text);
            // Remove disables the pane and drops it from window.Panes; a second Remove does not
            // throw.
            pane.Remove();
            Assert.False(pane.Enable || window.Panes.ContainsKey(pane.PaneID));
            pane.Remove();
            // Text set on a removed pane goes to the status line instead.
            pane.SetText("to the status line");
            Assert.Equal("to the status line", editor.GetStatus());

            string got = null;
            PaneCallback callback = (h, msg, id, lParam) => got = msg + " " + id + " " + lParam.ToString("x");
            // A pane made with a function pointer gets its clicks through the callback, which
            // records message, pane id and lParam.
            pane = AdvancedStatusBar.AddPane(window.Handle, Marshal.GetFunctionPointerForDelegate(callback), 40);
            Assert.True(window.ClickPane(pane.PaneID, false, 1, 2));
            // The expected lParam, 0x20001, holds the click's 2 in its high word and 1 in its low
            // word.
            Assert.Equal("5 " + pane.PaneID + " 20001", got);
        }
    }
}
