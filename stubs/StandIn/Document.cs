// Stand-in for one of the editor's documents: lines, caret and selection, scroll, modified flag,
// mode, path and undo snapshots. No wrapping, so view positions are logical positions.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace StandIn
{
    public class Document
    {
        /// <summary>
        /// Thirty lines count as visible whatever the window's size, while in the editor the page
        /// follows its window height.
        /// </summary>
        public const int VisibleLines = 30;

        public List<string> Lines = new List<string> { "" };
        public Point Anchor, Caret, Scroll;
        public bool Box, Modified;
        public string Mode = "Text", Path = "";
        public Stack<Tuple<string, Point>> Undo = new Stack<Tuple<string, Point>>();
        public IntPtr Frame, View;

        public string Text
        {
            get { return string.Join("\n", Lines); }
            set { Lines = new List<string>(value.Replace("\r\n", "\n").Split('\n')); }
        }

        public int SelType { get { return Box ? 2 : Anchor == Caret ? 0 : 1; } }

        public Point SelStart { get { return Before(Anchor, Caret) ? Anchor : Caret; } }

        public Point SelEnd { get { return Before(Anchor, Caret) ? Caret : Anchor; } }

        static bool Before(Point a, Point b)
        {
            return a.Y < b.Y || (a.Y == b.Y && a.X <= b.X);
        }

        public string SelText
        {
            get
            {
                if (!Box)
                {
                    return Text.Substring(Serial(SelStart), Serial(SelEnd) - Serial(SelStart));
                }
                int left = Math.Min(Anchor.X, Caret.X), right = Math.Max(Anchor.X, Caret.X);
                var rows = new List<string>();
                for (int y = SelStart.Y; y <= SelEnd.Y; y++)
                {
                    string line = Lines[y];
                    rows.Add(left < line.Length ? line.Substring(left, Math.Min(right, line.Length) - left) : "");
                }
                return string.Join("\n", rows);
            }
        }

        public Point Clamp(Point p)
        {
            int y = Math.Max(0, Math.Min(p.Y, Lines.Count - 1));
            return new Point(Math.Max(0, Math.Min(p.X, Lines[y].Length)), y);
        }

        // Serial index: each line break counts as one character.
        public int Serial(Point p)
        {
            p = Clamp(p);
            int serial = p.X;
            for (int y = 0; y < p.Y; y++)
            {
                serial += Lines[y].Length + 1;
            }
            return serial;
        }

        public Point Logical(int serial)
        {
            serial = Math.Max(0, serial);
            int y = 0;
            while (y < Lines.Count - 1 && serial > Lines[y].Length)
            {
                serial -= Lines[y].Length + 1;
                y++;
            }
            return Clamp(new Point(serial, y));
        }

        // A box may reach past a line's end, so its caret keeps the column it is given.
        public void Select(Point anchor, Point caret, bool box)
        {
            Anchor = box ? anchor : Clamp(anchor);
            Caret = box ? new Point(Math.Max(0, caret.X), Clamp(caret).Y) : Clamp(caret);
            Box = box;
            if (Caret.Y < Scroll.Y)
            {
                Scroll.Y = Caret.Y;
            }
            else if (Caret.Y >= Scroll.Y + VisibleLines)
            {
                Scroll.Y = Caret.Y - VisibleLines + 1;
            }
        }

        public void Edit(int start, int end, string text)
        {
            Undo.Push(Tuple.Create(Text, Caret));
            string old = Text;
            text = text.Replace("\r\n", "\n");
            Text = old.Substring(0, start) + text + old.Substring(end);
            Point caret = Logical(start + text.Length);
            Select(caret, caret, false);
            Modified = true;
        }

        // Over a box, the box's columns go from each of its lines and the text goes in at its top left.
        public void Insert(string text)
        {
            if (!Box)
            {
                Edit(Serial(SelStart), Serial(SelEnd), text);
                return;
            }
            var before = Tuple.Create(Text, Caret);
            int left = Math.Min(Anchor.X, Caret.X), right = Math.Max(Anchor.X, Caret.X);
            for (int y = SelStart.Y; y <= SelEnd.Y; y++)
            {
                int start = Math.Min(left, Lines[y].Length);
                Lines[y] = Lines[y].Remove(start, Math.Min(right, Lines[y].Length) - start);
            }
            int at = Serial(new Point(left, SelStart.Y));
            Edit(at, at, text);
            Undo.Pop();
            Undo.Push(before);
        }

        // Line k of the text goes in at the caret's column on line caret + k.
        public void InsertBox(string text)
        {
            Undo.Push(Tuple.Create(Text, Caret));
            string[] rows = text.Replace("\r\n", "\n").Split('\n');
            Point at = SelStart;
            for (int k = 0; k < rows.Length; k++)
            {
                while (at.Y + k >= Lines.Count)
                {
                    Lines.Add("");
                }
                Lines[at.Y + k] = Lines[at.Y + k].PadRight(at.X).Insert(at.X, rows[k]);
            }
            Point caret = new Point(at.X + rows[rows.Length - 1].Length, at.Y + rows.Length - 1);
            Select(caret, caret, false);
            Modified = true;
        }

        public bool UndoLast()
        {
            if (Undo.Count == 0)
            {
                return false;
            }
            var last = Undo.Pop();
            Text = last.Item1;
            Select(last.Item2, last.Item2, false);
            Modified = true;
            return true;
        }
    }
}
