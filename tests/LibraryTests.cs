/*
 * Checks Editor's text, caret, selection, position, clipboard and window-handle calls, plus how
 * DllInfo finds the editor, data and save paths. Each case runs on a fresh EditorWindow whose text
 * is given to Support.NewEditor. Positions print as x,y with x the column and y the line. Serial
 * positions count every line break as one character.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mery.DotNetLib;
using StandIn;
using Xunit;
using P = Mery.DotNetLib.Editor.Point;

namespace Tests
{
    public class LibraryTests
    {
        EditorWindow window;

        [Fact]
        public void DllInfoFindsTheEditorAndTheDataFolder()
        {
            // The plug-in adds only a static method that builds a DllInfo, so DllInfo is
            // constructed from inside a plug-in assembly laid out under Plugins.
            string bridge = Support.LayOut("public static DllInfo Info() { return new DllInfo(); }");
            string name = Path.GetFileNameWithoutExtension(bridge);
            string folder = Path.Combine(Path.GetDirectoryName(bridge), name);
            MethodInfo create = Assembly.LoadFrom(Path.Combine(folder, name + ".dll")).GetType("P").GetMethod("Info");
            // The editor folder is the parent of Plugins, two levels above the bridge.
            string editorFolder = Path.GetDirectoryName(Path.GetDirectoryName(bridge));

            DllInfo info = (DllInfo)create.Invoke(null, null);
            Assert.Equal(name, info.DllName);
            Assert.Equal(Path.Combine(editorFolder, "Mery.exe"), info.ExePath);
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // With no Mery.ini in the editor folder, the data folder is under the user's
            // application data.
            Assert.Equal(Path.Combine(appData, "Mery\\plugins", name), info.GetDefaultDataFolderPath());

            // Once Mery.ini exists beside the editor, a DllInfo built afterwards saves next to the
            // plug-in, with .xml as the default extension.
            File.WriteAllText(Path.Combine(editorFolder, "Mery.ini"), "");
            info = (DllInfo)create.Invoke(null, null);
            Assert.Equal(Path.Combine(folder, name + ".xml"), info.GetDefaultSaveFilePath());
            Assert.Equal(Path.Combine(folder, name + ".ini"), info.GetDefaultSaveFilePath(".ini"));
        }

        [Fact]
        public void ReadsText()
        {
            string longLine = new string('x', 1500);
            Editor editor = Support.NewEditor(out window, "ab\n\n" + longLine + "\ncd");
            // Four lines: ab, an empty line, 1500 x's and cd.
            Assert.Equal(4, editor.GetLines(true));
            Assert.Equal("ab", editor.GetLine(0, true));
            Assert.Equal(longLine, editor.GetLine(2, true));
            // With 3 as the middle argument only three characters of the long line come back.
            Assert.Equal("xxx", editor.GetLine(2, 3, true));
            Assert.Equal(0, editor.GetLineLength(1, true));
            // Counting line breaks: 2 + 1 + 0 + 1 + 1500 + 1 + 2 = 1507; without the three breaks,
            // 1504.
            Assert.Equal(1507, editor.GetLength(true));
            Assert.Equal(1504, editor.GetLength(false));
            Assert.Equal("ab\n\n" + longLine + "\ncd", editor.GetText());
            Assert.Equal(editor.GetText(), editor.GetTextFast());
        }

        [Fact]
        public void ReadsLongTextFastKeepingTheView()
        {
            string text = string.Join("\n", Enumerable.Range(0, 10001).Select(i => "line " + i));
            Editor editor = Support.NewEditor(out window, text);
            // Select takes start column and line, then end column and line: 1,5 to 2,9.
            editor.Select(1, 5, 2, 9, true, false);
            editor.SetScrollPos(0, 3);
            // GetTextFast over 10001 lines must leave the selection, scroll position and caret as
            // they were.
            Assert.Equal(text, editor.GetTextFast());
            Assert.Equal("1,5", editor.GetSelStart(true).ToString());
            Assert.Equal("2,9", editor.GetSelEnd(true).ToString());
            Assert.Equal("0,3", editor.GetScrollPos().ToString());
            editor.SetCaretPos(3, 4, true);
            Assert.Equal(text, editor.GetTextFast());
            Assert.Equal("3,4", editor.GetCaretPos(true).ToString());
        }

        [Fact]
        public void WritesTextAndUndoes()
        {
            Editor editor = Support.NewEditor(out window);
            editor.SetText("hello world");
            // SetText marks the document modified.
            Assert.True(editor.GetModified());
            editor.SetModified(false);
            Assert.False(editor.GetModified());
            editor.SetSelLogical(0, 0, 5, 0);
            editor.InsertString("bye");
            Assert.Equal("bye world", editor.GetText());
            // Undo brings back the hello that InsertString replaced.
            editor.ExecCommand(Editor.COMMAND_ID.MEID_EDIT_UNDO);
            Assert.Equal("hello world", editor.GetText());
            editor.EmptyUndoBuffer();
            bool check;
            // After EmptyUndoBuffer, undo reports disabled and a later undo changes nothing.
            Assert.False(editor.QueryStatus((uint)Editor.COMMAND_ID.MEID_EDIT_UNDO, out check));
            editor.ExecCommand(Editor.COMMAND_ID.MEID_EDIT_UNDO);
            Assert.Equal("hello world", editor.GetText());
        }

        [Fact]
        public void MovesCaretAndScroll()
        {
            Editor editor = Support.NewEditor(out window, "abc\ndefg\nhi");
            editor.SetCaretPos(2, 1, true);
            Assert.Equal("2,1", editor.GetCaretPos(true).ToString());
            Assert.Equal(Editor.SEL_TYPE.NONE, editor.GetSelType());
            // Moving the caret with extend on selects from 2,1 to 1,2.
            editor.SetCaretPosEx(1, 2, true, true);
            Assert.Equal("fg\nh", editor.GetSelText());
            Assert.Equal(new P(EditorWindow.CellWidth, 2 * EditorWindow.CellHeight).ToString(), editor.GetCaretPosOfScreen().ToString());
            editor.SetCaretPos(new P(9, 9), true);
            // 9,9 lies past the end, so the caret stops after hi, at 2,2.
            Assert.Equal("2,2", editor.GetCaretPos(false).ToString());
            editor.SetScrollPos(0, 1);
            Assert.Equal("0,1", editor.GetScrollPos().ToString());
        }

        [Fact]
        public void ConvertsPositions()
        {
            Editor editor = Support.NewEditor(out window, "abc\ndefg\nhi");
            Assert.Equal(1, editor.LineFromChar(5, true));
            Assert.Equal(4, editor.LineIndex(1, true));
            Assert.Equal(10, editor.LogicalToSerial(1, 2));
            Assert.Equal("1,2", editor.SerialToLogical(10).ToString());
            Assert.Equal("3,0", editor.SerialToLogical(3).ToString());
            Assert.Equal("2,1", editor.LogicalToView(2, 1).ToString());
            Assert.Equal("2,1", editor.ViewToLogical(2, 1).ToString());
        }

        [Fact]
        public void Selects()
        {
            Editor editor = Support.NewEditor(out window, "abcd\nefgh\nijkl");
            // The start is given after the end, and the selection comes back ordered from 1,0 to
            // 3,1.
            editor.SetSelView(3, 1, 1, 0);
            Assert.Equal("bcd\nefg", editor.GetSelText());
            Assert.Equal("1,0", editor.GetSelStart(true).ToString());
            Assert.Equal("3,1", editor.GetSelEnd(true).ToString());
            Assert.Equal(Editor.SEL_TYPE.CHAR, editor.GetSelType());
            editor.SetCaretPos(1, 1, true);
            editor.SetSelLength(2);
            Assert.Equal("fg", editor.GetSelText());
            editor.SetCaretPos(1, 1, true);
            // A negative length selects backward from 1,1, taking the line break and the e.
            editor.SetSelLength(-2);
            Assert.Equal("\ne", editor.GetSelText());

            editor.Select(1, 0, 3, 2, true, true);
            Assert.Equal(Editor.SEL_TYPE.BOX, editor.GetSelType());
            Assert.Equal("bc\nfg\njk", editor.GetSelText());
            Editor.ViewInfo view = editor.GetViewInfo();
            editor.Select(0, 0, 0, 0, true, Editor.SEL_TYPE.NONE);
            Assert.Equal(Editor.SEL_TYPE.NONE, editor.GetSelType());
            // RestoreViewInfo brings back the box selection saved by GetViewInfo.
            editor.RestoreViewInfo(view);
            Assert.Equal("bc\nfg\njk", editor.GetSelText());
            // SelectAll returns the selected length: 4 + 1 + 4 + 1 + 4 = 14.
            Assert.Equal(14, editor.SelectAll());
            Assert.Equal("abcd\nefgh\nijkl", editor.GetSelText());
        }

        [Fact]
        public void PastesBoxAndPlainText()
        {
            Editor editor = Support.NewEditor(out window, "ab\ncd\nef");
            editor.SetCaretPos(1, 1, true);
            new Mery.DotNetDll.Clipboard().SetText("X\nY\nZ", true);
            editor.ExecCommand(Editor.COMMAND_ID.MEID_EDIT_PASTE);
            Assert.Equal("ab\ncXd\neYf\n Z", editor.GetText());
            // Plain text pastes as one run at the caret.
            new Mery.DotNetDll.Clipboard().SetText("12", false);
            editor.SetCaretPos(0, 0, true);
            editor.ExecCommand(Editor.COMMAND_ID.MEID_EDIT_PASTE);
            Assert.Equal("12ab", editor.GetLine(0, true));
        }

        [Fact]
        public void FindsDocumentWindows()
        {
            Editor editor = Support.NewEditor(out window);
            editor.New();
            IntPtr[] handles = editor.GetEditorHandles();
            // Handles come back in document order, one frame each, and GetNotePadHandle maps a
            // frame to its view.
            Assert.Equal(window.Documents.Select(d => d.Frame), handles);
            Assert.Equal(window.Documents[1].View, editor.GetNotePadHandle(handles[1]));
        }
    }
}
