// Stand-in for the text editor that loads the plug-ins: its window shows the active document,
// the status text and panes, and hosts open bars; it answers the editor messages Editor.cs and
// AdvancedLib send. A plain stand-in, not the editor: .NET Regex stands in for its search engine.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mery.DotNetLib;

namespace StandIn
{
    public class Plugin
    {
        public string Name;
        public IntPtr Instance;
        public Action<uint, uint, int> AdvancedMessageProcess;
    }

    public class Pane
    {
        public int Id;
        public IntPtr Callback;
        public Plugin Owner;
        public ToolStripStatusLabel Label;
    }

    public partial class EditorWindow : Form
    {
        public const int CellWidth = 8, CellHeight = 16, LineMargin = 2;
        public const uint Version = 0x02060000;
        const uint AdvancedMessage = 49151, AdvancedMagicNumber = 3237998080;
        const int PaneClick = 5, PaneContextMenu = 6, MaxPath = 260, POS_DEVELOP = 2;
        const int NEXT = 0x1, REPLACE_ALL = 0x2, MATCH_CASE = 0x8, REG_EXP = 0x20, ONLY_WORD = 0x40;
        const int AROUND = 0x80, REPLACE_SEL_ONLY = 0x100, SELECT_ALL = 0x100;
        static readonly Dictionary<int, string> messages = Names("MESSEAGE_CODE");
        static readonly Dictionary<int, string> infos = Names("INFO_CODE");
        static int nextWindow = 0x7E000000;

        public readonly List<Document> Documents = new List<Document>();
        public Document Doc;
        /// <summary>
        /// Only these three modes exist here, while the editor lists the modes set up in it.
        /// ME_SET_MODE refuses any other name by answering 0.
        /// </summary>
        public readonly string[] Modes = { "Text", "C#", "HTML" };
        public string Status = "";
        public bool Combined, Redraw = true;
        public readonly List<Plugin> Plugins = new List<Plugin>();
        public Plugin CurrentPlugin;
        public readonly Dictionary<int, Pane> Panes = new Dictionary<int, Pane>();
        public readonly Dictionary<int, Control> Bars = new Dictionary<int, Control>();
        int lastId;
        readonly TextBox view = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, WordWrap = false };
        readonly StatusStrip statusBar = new StatusStrip();
        readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };

        // Message numbers are read from the library's own enums, so both sides count alike.
        static Dictionary<int, string> Names(string enumName)
        {
            Type type = typeof(Editor).GetNestedType(enumName, BindingFlags.NonPublic);
            var names = new Dictionary<int, string>();
            foreach (string name in Enum.GetNames(type))
            {
                if (name != "ME_FIRST" && name != "ME_LAST")
                {
                    names[(int)Enum.Parse(type, name)] = name;
                }
            }
            return names;
        }

        public EditorWindow()
        {
            Text = "Stand-in editor";
            Size = new Size(800, 600);
            Font = new Font(FontFamily.GenericMonospace, 10);
            statusBar.Items.Add(statusLabel);
            Controls.Add(view);
            Controls.Add(statusBar);
            NewDocument();
            ActiveWindow = Handle;
            Register();
        }

        public Document NewDocument()
        {
            Doc = new Document { Frame = (IntPtr)(nextWindow += 2), View = (IntPtr)(nextWindow + 1) };
            Documents.Add(Doc);
            Changed();
            return Doc;
        }

        public void Changed()
        {
            if (Redraw)
            {
                view.Text = Doc.Text.Replace("\n", Environment.NewLine);
                statusLabel.Text = Status;
            }
        }

        IntPtr Message(uint msg, IntPtr w, IntPtr l)
        {
            if (msg == AdvancedMessage && (uint)(long)w == AdvancedMagicNumber)
            {
                return Advanced((int)Marshal.ReadInt32(l), Marshal.ReadIntPtr(l, IntPtr.Size), Marshal.ReadIntPtr(l, 2 * IntPtr.Size));
            }
            string name;
            if (!messages.TryGetValue((int)msg, out name))
            {
                return IntPtr.Zero;
            }
            IntPtr result = Answer(name, w, l);
            Changed();
            return result;
        }

        IntPtr Answer(string name, IntPtr w, IntPtr l)
        {
            int ps = IntPtr.Size;
            switch (name)
            {
                case "ME_NEW":
                    return NewDocument().Frame;
                case "ME_GET_CMD_ID":
                    int index = Plugins.FindIndex(p => p.Instance == l);
                    return (IntPtr)(index < 0 ? 0 : (int)Editor.COMMAND_ID.MEID_MY_PLUGINS + index);
                case "ME_QUERY_STATUS":
                    Marshal.WriteInt32(l, 0);
                    // The check flag is always cleared, and only paste and undo can report
                    // enabled. Every other command answers disabled here, unlike the editor, which
                    // reports its own state for each command.
                    return Bool(CommandEnabled((int)w));
                case "ME_GET_SEL_TEXT":
                    return (IntPtr)Copy(Doc.SelText, l, (int)w);
                case "ME_GET_LINES":
                    return (IntPtr)Doc.Lines.Count;
                case "ME_GET_LINE":
                    int y = (int)Marshal.ReadIntPtr(w, 2 * ps);
                    return (IntPtr)Copy(y < Doc.Lines.Count ? Doc.Lines[y] : "", l, (int)Marshal.ReadIntPtr(w));
                case "ME_GET_CARET_POS":
                    Point caret = Doc.Caret;
                    // Pixel positions come from fixed cells, column times 8 and line times 16,
                    // where the editor measures with its font. ME_GET_MARGIN likewise gives a
                    // fixed 2.
                    WritePoint(l, (int)w == POS_DEVELOP ? new Point(caret.X * CellWidth, caret.Y * CellHeight) : caret);
                    return (IntPtr)1;
                case "ME_GET_SCROLL_POS":
                    WritePoint(l, Doc.Scroll);
                    return (IntPtr)1;
                case "ME_SET_SCROLL_POS":
                    Point scroll = ReadPoint(l);
                    Doc.Scroll = new Point(Math.Max(0, scroll.X), Math.Max(0, Math.Min(scroll.Y, Doc.Lines.Count - 1)));
                    return (IntPtr)1;
                case "ME_LINE_FROM_CHAR":
                    return (IntPtr)Doc.Logical((int)l).Y;
                case "ME_LINE_INDEX":
                    return (IntPtr)Doc.Serial(new Point(0, (int)l));
                case "ME_LOAD_FILE":
                    return Bool(LoadFile(Marshal.PtrToStringUni(l), w != IntPtr.Zero));
                case "ME_LOGICAL_TO_SERIAL":
                    return (IntPtr)Doc.Serial(ReadPoint(l));
                case "ME_LOGICAL_TO_VIEW":
                case "ME_VIEW_TO_LOGICAL":
                    WritePoint(l, ReadPoint(w));
                    return (IntPtr)1;
                case "ME_SAVE_FILE":
                    return Bool(Save(Doc, Marshal.PtrToStringUni(l)));
                case "ME_SERIAL_TO_LOGICAL":
                    WritePoint(l, Doc.Logical((int)w));
                    return (IntPtr)1;
                case "ME_SET_CARET_POS":
                    // Low word: position kind; high word: extend the selection.
                    bool extend = ((int)w >> 16) != 0;
                    // The position kind in the low word is not read, so every point is taken as
                    // logical, where the editor tells the kinds apart.
                    Doc.Select(extend ? Doc.Anchor : ReadPoint(l), ReadPoint(l), false);
                    return (IntPtr)1;
                case "ME_EXEC_COMMAND":
                    return Bool(Exec((int)w));
                case "ME_GET_MODIFIED":
                    return Bool(Doc.Modified);
                case "ME_SET_MODIFIED":
                    Doc.Modified = w != IntPtr.Zero;
                    return (IntPtr)1;
                case "ME_GET_SEL_START":
                    WritePoint(l, Doc.SelStart);
                    return (IntPtr)1;
                case "ME_GET_SEL_END":
                    WritePoint(l, Doc.SelEnd);
                    return (IntPtr)1;
                case "ME_SET_SEL_LENGTH":
                    Doc.Select(Doc.Caret, Doc.Logical(Doc.Serial(Doc.Caret) + (int)w), false);
                    return (IntPtr)1;
                case "ME_GET_MODE":
                    return (IntPtr)Copy(Doc.Mode, l, MaxPath);
                case "ME_SET_MODE":
                    string mode = Marshal.PtrToStringUni(l);
                    if (Array.IndexOf(Modes, mode) < 0)
                    {
                        return IntPtr.Zero;
                    }
                    Doc.Mode = mode;
                    return (IntPtr)1;
                case "ME_EMPTY_UNDO_BUFFER":
                    Doc.Undo.Clear();
                    return (IntPtr)1;
                case "ME_INSERT_STRING":
                    Doc.Insert(Marshal.PtrToStringUni(l));
                    return (IntPtr)1;
                case "ME_SET_SEL_VIEW":
                    Doc.Select(ReadPoint(w), ReadPoint(l), false);
                    return (IntPtr)1;
                case "ME_FIND":
                    return Bool(Find(Marshal.PtrToStringUni(l), (int)w));
                case "ME_REPLACE":
                    string from = Marshal.PtrToStringUni(l);
                    return Bool(Replace(from, Marshal.PtrToStringUni(l + (from.Length + 1) * 2), (int)w));
                case "ME_SET_STATUS":
                    Status = Marshal.PtrToStringUni(l) ?? "";
                    return (IntPtr)1;
                case "ME_CONVERT":
                    return Bool(Convert((int)w));
                case "ME_GET_MARGIN":
                    return (IntPtr)LineMargin;
                case "ME_GET_VERSION":
                    return (IntPtr)Version;
                case "ME_REDRAW":
                    Redraw = w != IntPtr.Zero;
                    return (IntPtr)1;
                case "ME_GET_SEL_TYPE":
                    return (IntPtr)Doc.SelType;
                case "ME_IS_CHAR_HALF_OR_FULL":
                    char ch = (char)(int)w;
                    return (IntPtr)(ch < 0x100 || (ch >= 0xFF61 && ch <= 0xFF9F) ? 1 : 2);
                case "ME_INFO":
                    string info;
                    return infos.TryGetValue((int)w, out info) ? Info(info, l) : IntPtr.Zero;
                case "ME_GET_STATUS":
                    return (IntPtr)Copy(Status, l, (int)w);
                case "ME_CUSTOM_BAR_OPEN":
                    return (IntPtr)OpenBar(Marshal.ReadIntPtr(l, 2 * ps), Marshal.ReadInt32(l, 4 * ps), true);
                case "ME_CUSTOM_BAR_CLOSE":
                case "ME_TOOL_BAR_CLOSE":
                    Control bar;
                    if (!Bars.TryGetValue((int)w, out bar))
                    {
                        return IntPtr.Zero;
                    }
                    Controls.Remove(bar);
                    Bars.Remove((int)w);
                    return (IntPtr)1;
                case "ME_MATCH_REGEX":
                    return Bool(MatchRegex(l));
                case "ME_FIND_REGEX":
                    return Bool(FindRegex(l));
                case "ME_ENUM_MODE":
                    // Each name null-terminated, one more null at the end.
                    return (IntPtr)Copy(string.Join("\0", Modes) + "\0", l, (int)w);
                case "ME_TOOL_BAR_OPEN":
                    return (IntPtr)OpenBar(Marshal.ReadIntPtr(l, 2 * ps), (int)Editor.BAR_POS.TOP, Marshal.ReadInt32(l, 3 * ps + 8) != 0);
                case "ME_TOOL_BAR_SHOW":
                    Control toolBar;
                    if (!Bars.TryGetValue((int)w, out toolBar))
                    {
                        return IntPtr.Zero;
                    }
                    toolBar.Visible = l != IntPtr.Zero;
                    return (IntPtr)1;
            }
            return IntPtr.Zero;
        }

        IntPtr Info(string code, IntPtr l)
        {
            int index = (int)l;
            switch (code)
            {
                case "MI_GET_FILE_NAME":
                    return (IntPtr)Copy(Doc.Path, l, MaxPath);
                case "MI_IS_WINDOW_COMBINED":
                    return Bool(Combined);
                case "MI_WINDOW_COMBINE":
                    Combined = l != IntPtr.Zero;
                    return (IntPtr)1;
                case "MI_GET_DOC_COUNT":
                    return (IntPtr)Documents.Count;
                case "MI_INDEX_TO_DOC":
                    return index >= 0 && index < Documents.Count ? Documents[index].Frame : IntPtr.Zero;
                case "MI_DOC_TO_INDEX":
                    return (IntPtr)Documents.FindIndex(d => d.Frame == l);
                case "MI_GET_ACTIVE_INDEX":
                    return (IntPtr)Documents.IndexOf(Doc);
                case "MI_SET_ACTIVE_INDEX":
                case "MI_SET_ACTIVE_DOC":
                    Document doc = code == "MI_SET_ACTIVE_DOC" ? Documents.Find(d => d.Frame == l)
                        : index >= 0 && index < Documents.Count ? Documents[index] : null;
                    Doc = doc ?? Doc;
                    return Bool(doc != null);
                case "MI_GET_ACTIVE_DOC":
                    return Doc.Frame;
                case "MI_CLOSE_DOC":
                    Documents.Remove(Doc);
                    if (Documents.Count == 0)
                    {
                        return NewDocument().Frame;
                    }
                    Doc = Documents[Documents.Count - 1];
                    return (IntPtr)1;
                case "MI_SAVE_DOC":
                    return Bool(Doc.Path != "" && Save(Doc, Doc.Path));
                case "MI_GET_FONT_NAME":
                    return (IntPtr)Copy(Font.Name, l, MaxPath);
                case "MI_GET_FONT_CHARSET":
                    return (IntPtr)Copy(Font.GdiCharSet.ToString(CultureInfo.InvariantCulture), l, MaxPath);
                case "MI_GET_FONT_SIZE":
                    return (IntPtr)(int)Math.Round(Font.SizeInPoints);
            }
            return IntPtr.Zero;
        }

        static IntPtr Bool(bool value)
        {
            return (IntPtr)(value ? 1 : 0);
        }

        static Point ReadPoint(IntPtr p)
        {
            return new Point(Marshal.ReadInt32(p), Marshal.ReadInt32(p, 4));
        }

        static void WritePoint(IntPtr p, Point point)
        {
            Marshal.WriteInt32(p, point.X);
            Marshal.WriteInt32(p, 4, point.Y);
        }

        bool CommandEnabled(int command)
        {
            if (command == (int)Editor.COMMAND_ID.MEID_EDIT_PASTE)
            {
                return Clipboard.ContainsText();
            }
            return command == (int)Editor.COMMAND_ID.MEID_EDIT_UNDO && Doc.Undo.Count > 0;
        }

        // Paste (box text marked MSDEVColumnSelect pastes as a box) and undo; other commands answer 0.
        bool Exec(int command)
        {
            if (command == (int)Editor.COMMAND_ID.MEID_EDIT_UNDO)
            {
                return Doc.UndoLast();
            }
            if (command != (int)Editor.COMMAND_ID.MEID_EDIT_PASTE || !Clipboard.ContainsText())
            {
                return false;
            }
            IDataObject data = Clipboard.GetDataObject();
            string text = Clipboard.GetText();
            if (data.GetDataPresent("MSDEVColumnSelect"))
            {
                Doc.InsertBox(text);
            }
            else
            {
                Doc.Insert(text);
            }
            return true;
        }

        bool LoadFile(string path, bool allowNewWindow)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            if (allowNewWindow && (Doc.Path != "" || Doc.Modified || Doc.Text != ""))
            {
                NewDocument();
            }
            Doc.Text = File.ReadAllText(path);
            Doc.Path = path;
            Doc.Modified = false;
            Doc.Undo.Clear();
            Doc.Select(Point.Empty, Point.Empty, false);
            return true;
        }

        static bool Save(Document doc, string path)
        {
            // File.WriteAllText writes UTF-8 without a byte order mark, and the lines come joined
            // by "\n", where the editor saves in the document's own encoding and line breaks.
            File.WriteAllText(path, doc.Text);
            doc.Path = path;
            doc.Modified = false;
            return true;
        }

        static Regex MakeRegex(string what, int flags)
        {
            string pattern = (flags & REG_EXP) != 0 ? what : Regex.Escape(what);
            if ((flags & ONLY_WORD) != 0)
            {
                pattern = @"\b(?:" + pattern + @")\b";
            }
            return new Regex(pattern, RegexOptions.Multiline | ((flags & MATCH_CASE) != 0 ? 0 : RegexOptions.IgnoreCase));
        }

        // Forwards from the selection's end with NEXT, else backwards from its start; AROUND wraps.
        Match FindMatch(Regex regex, string text, int flags)
        {
            bool next = (flags & NEXT) != 0;
            int from = next ? Doc.Serial(Doc.SelEnd) : Doc.Serial(Doc.SelStart);
            Match match = next ? regex.Match(text, from) : Last(regex, text, from);
            if (!match.Success && (flags & AROUND) != 0)
            {
                match = next ? regex.Match(text) : Last(regex, text, text.Length + 1);
            }
            return match;
        }

        static Match Last(Regex regex, string text, int before)
        {
            Match last = Match.Empty;
            for (Match m = regex.Match(text); m.Success && m.Index < before; m = m.NextMatch())
            {
                last = m;
            }
            return last;
        }

        bool Find(string what, int flags)
        {
            Match match = FindMatch(MakeRegex(what, flags), Doc.Text, flags);
            if (match.Success)
            {
                Doc.Select(Doc.Logical(match.Index), Doc.Logical(match.Index + match.Length), false);
            }
            return match.Success;
        }

        bool Replace(string from, string to, int flags)
        {
            Regex regex = MakeRegex(from, flags);
            string text = Doc.Text;
            if ((flags & REG_EXP) == 0)
            {
                to = to.Replace("$", "$$");
            }
            if ((flags & REPLACE_ALL) != 0)
            {
                bool selection = (flags & REPLACE_SEL_ONLY) != 0;
                int start = selection ? Doc.Serial(Doc.SelStart) : 0;
                int end = selection ? Doc.Serial(Doc.SelEnd) : text.Length;
                string part = text.Substring(start, end - start);
                if (!regex.IsMatch(part))
                {
                    return false;
                }
                Doc.Edit(start, end, regex.Replace(part, to));
                return true;
            }
            Match match = FindMatch(regex, text, flags | NEXT);
            if (!match.Success)
            {
                return false;
            }
            string replaced = match.Result(to);
            Doc.Edit(match.Index, match.Index + match.Length, replaced);
            Doc.Select(Doc.Logical(match.Index), Doc.Logical(match.Index + replaced.Length), false);
            return true;
        }

        // The selection, or the whole text with SELECT_ALL, converted and selected again.
        bool Convert(int flags)
        {
            bool all = (flags & SELECT_ALL) != 0;
            int start = all ? 0 : Doc.Serial(Doc.SelStart);
            int end = all ? Doc.Text.Length : Doc.Serial(Doc.SelEnd);
            string part = Doc.Text.Substring(start, end - start);
            switch ((Editor.CONVERT_FLAG)(flags & 0xFF))
            {
                case Editor.CONVERT_FLAG.MAKE_LOWER:
                    part = part.ToLowerInvariant();
                    break;
                case Editor.CONVERT_FLAG.MAKE_UPPER:
                    part = part.ToUpperInvariant();
                    break;
                case Editor.CONVERT_FLAG.HAN_TO_ZEN:
                    part = Regex.Replace(part, "[!-~ ]", m => m.Value == " " ? "\u3000" : ((char)(m.Value[0] + 0xFEE0)).ToString());
                    break;
                case Editor.CONVERT_FLAG.ZEN_TO_HAN:
                    part = Regex.Replace(part, "[\uFF01-\uFF5E\u3000]", m => m.Value == "\u3000" ? " " : ((char)(m.Value[0] - 0xFEE0)).ToString());
                    break;
                case Editor.CONVERT_FLAG.CAPITALIZE:
                    part = Regex.Replace(part.ToLowerInvariant(), @"\b\w", m => m.Value.ToUpperInvariant());
                    break;
                default:
                    return false;
            }
            Doc.Edit(start, end, part);
            Doc.Select(Doc.Logical(start), Doc.Logical(start + part.Length), false);
            return true;
        }

        // MATCH_REGEX_INFO: cbSize, flags, then regex, text, replace, result, cchResult.
        static bool MatchRegex(IntPtr info)
        {
            int ps = IntPtr.Size;
            Regex regex = MakeRegex(Marshal.PtrToStringUni(Marshal.ReadIntPtr(info, 8)), Marshal.ReadInt32(info, 4) | REG_EXP);
            string text = Marshal.PtrToStringUni(Marshal.ReadIntPtr(info, 8 + ps));
            string replace = Marshal.PtrToStringUni(Marshal.ReadIntPtr(info, 8 + 2 * ps));
            if (!regex.IsMatch(text))
            {
                return false;
            }
            Copy(replace == null ? "" : regex.Replace(text, replace), Marshal.ReadIntPtr(info, 8 + 3 * ps), Marshal.ReadInt32(info, 8 + 4 * ps));
            return true;
        }

        // FIND_REGEX_INFO: cbSize, flags, then regex, text, and where to write start, end, next.
        static bool FindRegex(IntPtr info)
        {
            int ps = IntPtr.Size;
            IntPtr text = Marshal.ReadIntPtr(info, 8 + ps);
            Match match = MakeRegex(Marshal.PtrToStringUni(Marshal.ReadIntPtr(info, 8)), Marshal.ReadInt32(info, 4) | REG_EXP)
                .Match(Marshal.PtrToStringUni(text));
            if (match.Success)
            {
                int end = match.Index + match.Length;
                Marshal.WriteIntPtr(Marshal.ReadIntPtr(info, 8 + 2 * ps), text + match.Index * 2);
                Marshal.WriteIntPtr(Marshal.ReadIntPtr(info, 8 + 3 * ps), text + end * 2);
                Marshal.WriteIntPtr(Marshal.ReadIntPtr(info, 8 + 4 * ps), text + (match.Length == 0 ? end + 1 : end) * 2);
            }
            return match.Success;
        }

        // The bar's client is docked in this window.
        int OpenBar(IntPtr client, int position, bool visible)
        {
            // Control.FromHandle finds only windows that Windows Forms made in this process, so
            // any other handle gives 0 here, while the editor takes any window as a bar's client.
            Control control = Control.FromHandle(client);
            if (control == null)
            {
                return 0;
            }
            Form form = control as Form;
            if (form != null)
            {
                form.TopLevel = false;
                form.FormBorderStyle = FormBorderStyle.None;
            }
            DockStyle[] docks = { DockStyle.Left, DockStyle.Top, DockStyle.Right, DockStyle.Bottom };
            control.Dock = docks[Math.Max(0, Math.Min(position, 3))];
            control.Visible = visible;
            Controls.Add(control);
            view.BringToFront();
            Bars[++lastId] = control;
            return lastId;
        }

        // The extended status bar: 1 is it there, 2 add a pane, 3 delete one, 4 set a pane's text.
        IntPtr Advanced(int command, IntPtr w, IntPtr l)
        {
            Pane pane;
            switch (command)
            {
                case 1:
                    return (IntPtr)1;
                case 2:
                    pane = new Pane { Id = ++lastId, Callback = w, Owner = CurrentPlugin };
                    pane.Label = new ToolStripStatusLabel { AutoSize = false, Width = (int)l, BorderSides = ToolStripStatusLabelBorderSides.Left };
                    statusBar.Items.Add(pane.Label);
                    Panes[pane.Id] = pane;
                    return (IntPtr)pane.Id;
                case 3:
                case 4:
                    if (!Panes.TryGetValue((int)w, out pane))
                    {
                        return IntPtr.Zero;
                    }
                    if (command == 3)
                    {
                        statusBar.Items.Remove(pane.Label);
                        Panes.Remove(pane.Id);
                    }
                    else
                    {
                        pane.Label.Text = Marshal.PtrToStringUni(l);
                    }
                    return (IntPtr)1;
            }
            return IntPtr.Zero;
        }

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        delegate void PaneCallback(IntPtr hWnd, uint msg, uint wParam, int lParam);

        // A click goes to the pane's callback, or, with none, to the plug-in that added it.
        public bool ClickPane(int id, bool contextMenu, int a, int b)
        {
            Pane pane;
            if (!Panes.TryGetValue(id, out pane))
            {
                return false;
            }
            uint msg = (uint)(contextMenu ? PaneContextMenu : PaneClick);
            int lParam = (b << 16) | (a & 0xFFFF);
            if (pane.Callback != IntPtr.Zero)
            {
                Marshal.GetDelegateForFunctionPointer(pane.Callback, typeof(PaneCallback)).DynamicInvoke(Handle, msg, (uint)id, lParam);
            }
            else if (pane.Owner != null)
            {
                CurrentPlugin = pane.Owner;
                pane.Owner.AdvancedMessageProcess(msg, (uint)id, lParam);
            }
            return true;
        }
    }
}
