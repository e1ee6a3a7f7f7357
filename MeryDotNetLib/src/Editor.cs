/*
 * Wraps window messages sent to an external editor's main window in a managed Editor object, so
 * callers can read and change text, the caret, the selection, the scroll position, modes,
 * documents and bars. Each public call packs its arguments into a SendMessageW request to the
 * stored handle, using the MESSEAGE_CODE value and the P/Invoke overload that matches the
 * parameter shape. Calls that return text share one reusable StringBuilder, which InitBuf resets
 * before each use. Where a reply can be cut off, the buffer is sized from a query and the request
 * is sent again. Composite operations such as GetLength, GetText, SelectAll, SetText and box
 * selection are built from the simpler message wrappers. Selection state can be saved with
 * GetViewInfo and put back with RestoreViewInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;


namespace Mery.DotNetLib
{
    /// <summary>
    /// Holds the target window handle and one shared text buffer. Every method talks to the editor
    /// only through synchronous Win32 calls on that handle, so a call returns after the editor has
    /// handled the message. Because the buffer is shared, each text-returning method turns it into
    /// a string before returning, and two calls must not overlap on the same instance.
    /// </summary>
    public class Editor
    {
        /// <summary>
        /// エディタのメインウィンドウのハンドル
        /// </summary>
        public IntPtr hwnd { get; set; }

        /// <summary>
        /// 文字列バッファ
        /// </summary>
        StringBuilder buf;

        /// <summary>
        /// 文字列バッファを初期化
        /// </summary>
        void InitBuf()
        {
            // The builder is created lazily, once, at INIT_BUF_SIZE and then kept for the object's
            // life. Its capacity therefore only grows: a buffer enlarged for a long line stays
            // large for later calls.
            if (buf == null)
            {
                buf = new StringBuilder(INIT_BUF_SIZE);
            }
            // Setting Length to 0 drops the previous contents but keeps the capacity, so no
            // reallocation happens between calls.
            buf.Length = 0;
        }

        public Editor(IntPtr hwnd)
        {
            // Every message in the class goes to this handle. The hwnd property setter can point
            // an existing instance at another window.
            this.hwnd = hwnd;
        }

        public IntPtr GetNotePadHandle(IntPtr hDocument)
        {
            // GW_CHILD asks Win32 for the first child of the given document window in z-order; the
            // result is IntPtr.Zero when the window has no child.
            return GetWindow(hDocument, GW_CHILD);
        }

        public IntPtr[] GetEditorHandles()
        {
            // Receives the process id of the main window; only top-level windows owned by that
            // same process are considered below.
            IntPtr meryProcessID;
            List<IntPtr> handles = new List<IntPtr>();
            GetWindowThreadProcessId(hwnd, out meryProcessID);
            // EnumWindows visits top-level windows only and calls the lambda synchronously for
            // each one, so the captured list is complete before the call returns.
            EnumWindows((hWnd, lParam) =>
            {
                IntPtr pid;
                GetWindowThreadProcessId(hWnd, out pid);
                if (pid == meryProcessID)
                {
                    // The class name buffer holds MAX_CLASS_NAME (16) characters. GetClassName
                    // truncates longer names to fit, and "TChildForm" has 10 characters, so it is
                    // read whole.
                    StringBuilder className = new StringBuilder(MAX_CLASS_NAME);
                    GetClassName(hWnd, className, className.Capacity);
                    // String equality is ordinal and case-sensitive, so only an exact class name
                    // match is kept.
                    if (className.ToString() == CHILD_FORM_CLASS_NAME)
                    {
                        handles.Add(hWnd);
                    }
                }
                // Returning nonzero tells EnumWindows to go on, so every matching window is
                // collected, not only the first.
                return 1;
            }, IntPtr.Zero);

            // Handles come back in enumeration order. The array is empty when no window of that
            // process has the class name.
            return handles.ToArray();
        }


        #region メッセージを送信

        /// <summary>
        /// 新規作成
        /// </summary>
        /// <returns></returns>
        public IntPtr New()
        {
            // The raw message result is handed back to the caller unchanged.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_NEW, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// ファイル読み込み
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="allowNewWindow"></param>
        /// <returns></returns>
        public bool LoadFile(string filename, bool allowNewWindow)
        {
            // allowNewWindow becomes 1 or 0 in wParam, and the file name is marshalled as a UTF-16
            // pointer in lParam. Any nonzero reply is reported as success.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_LOAD_FILE, (IntPtr)(allowNewWindow ? 1 : 0), filename) != IntPtr.Zero;
        }

        /// <summary>
        /// ファイル保存
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool SaveFile(string filename)
        {
            // wParam is always 1 here, and the name is marshalled the same way as in LoadFile. A
            // zero reply gives false.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SAVE_FILE, (IntPtr)1, filename) != IntPtr.Zero;
        }

        /// <summary>
        /// コマンド実行
        /// </summary>
        /// <param name="cmdID"></param>
        public void ExecCommand(uint cmdID)
        {
            // The reply is discarded, so the caller cannot tell whether the command ran.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_EXEC_COMMAND, (IntPtr)cmdID, IntPtr.Zero);
        }

        /// <summary>
        /// コマンド実行
        /// </summary>
        /// <param name="cmdID"></param>
        public void ExecCommand(COMMAND_ID cmdID)
        {
            // Casts the enum to its numeric value and reuses the uint overload, so both overloads
            // send an identical message.
            ExecCommand((uint)cmdID);
        }

        /// <summary>
        /// コマンドIDを取得
        /// </summary>
        /// <param name="hInstance"></param>
        /// <returns></returns>
        public uint GetCmdID(IntPtr hInstance)
        {
            // The module handle travels in lParam with wParam zero; the pointer-sized reply is
            // narrowed to uint.
            return (uint)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_CMD_ID, IntPtr.Zero, hInstance);
        }

        /// <summary>
        /// コマンドステートチェック
        /// </summary>
        /// <param name="cmdID"></param>
        /// <param name="check"></param>
        /// <returns></returns>
        public bool QueryStatus(uint cmdID, out bool check)
        {
            // The out bool is filled by the marshaller from what the editor writes to lParam. The
            // return value reports whether the reply was nonzero, independently of check.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_QUERY_STATUS, (IntPtr)cmdID, out check) != IntPtr.Zero;
        }

        public ViewInfo GetViewInfo()
        {
            // Captures everything in view coordinates (logical false), which is why
            // RestoreViewInfo replays the selection with logical false as well. The selection type
            // is read first, then the start, the end and the scroll position.
            return new ViewInfo
            {
                SelectType = this.GetSelType(),
                Begin = this.GetSelStart(false),
                End = this.GetSelEnd(false),
                Scroll = this.GetScrollPos()
            };
        }

        public void RestoreViewInfo(ViewInfo info)
        {
            // The selection is placed first and the scroll position applied last, so any scrolling
            // caused by placing the selection is replaced by the saved view.
            this.Select(info.Begin.x, info.Begin.y, info.End.x, info.End.y, false, info.SelectType);
            this.SetScrollPos(info.Scroll.x, info.Scroll.y);
        }

        /// <summary>
        /// 行の数を取得
        /// </summary>
        /// <param name="logical">論理行か？</param>
        /// <returns></returns>
        public int GetLines(bool logical)
        {
            // logical picks POS_LOGICAL (1) or POS_VIEW (0) as wParam. The two counts can differ
            // when lines are wrapped on screen.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINES, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), IntPtr.Zero);
        }

        /// <summary>
        /// 行を取得
        /// </summary>
        /// <param name="line">行番号(0 origin)</param>
        /// <param name="logical">論理行か？</param>
        /// <returns></returns>
        public string GetLine(int line, bool logical)
        {
            // Resets the shared buffer; its current capacity is what the first request may fill.
            InitBuf();
            // cch tells the editor how many UTF-16 slots the buffer has, including the terminating
            // null.
            var info = new GET_LINE_INFO(buf.Capacity, logical, line);
            //バッファを渡して
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINE, ref info, buf);
            // A reply that fills every slot but the terminator may have been cut off. For example,
            // with capacity 1024 a returned length of 1023 triggers the size query below.
            if (buf.Length == buf.Capacity - 1)
            {
                //バッファが足らない
                info.cch = UIntPtr.Zero;
                // Sending cch zero makes the reply the required size, and the buffer is grown to
                // at least that.
                buf.EnsureCapacity((int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINE, ref info, buf));
                // EnsureCapacity can give more than requested, so cch is set to the actual
                // capacity before the second request.
                info.cch = (UIntPtr)buf.Capacity;
                //改めて取得

                SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINE, ref info, buf);
            }

            // Converted to a string now, because the next call on this object reuses and clears
            // the buffer.
            return buf.ToString();
        }

        /// <summary>
        /// 行を指定した長さで取得
        /// </summary>
        /// <param name="line">行番号(0 origin)</param>
        /// <param name="length">行の長さ</param>
        /// <param name="logical">論理行か？</param>
        /// <returns></returns>
        public string GetLine(int line, int length, bool logical)
        {
            InitBuf();
            // One extra slot for the terminating null. For example, length 5 tells the editor
            // there are 6 slots.
            length += 1; 
            // Grows only when needed. The initial 1024 capacity covers lengths up to 1023 without
            // growing.
            if (buf.Capacity < length)
                buf.EnsureCapacity(length);
            var info = new GET_LINE_INFO(length, logical, line);
            //バッファを渡して
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINE, ref info, buf);

            // Unlike the other overload there is no size check or retry, so the result holds at
            // most length characters.
            return buf.ToString();
        }

        /// <summary>
        /// 指定した行の長さを取得（EOFを含まない）
        /// </summary>
        /// <param name="line">行番号(0 origin)</param>
        /// <param name="logical">論理行か？</param>
        /// <returns></returns>
        public int GetLineLength(int line, bool logical)
        {
            // A zero capacity and a null lParam turn ME_GET_LINE into a size query for the given
            // line.
            var info = new GET_LINE_INFO(0, logical, line);
            // The reply is taken as the size including the terminating null, so 1 is subtracted to
            // give the character count.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_LINE, ref info, IntPtr.Zero) - 1;
        }

        /// <summary>
        /// 文字数を取得
        /// </summary>
        /// <param name="inculdeLine">改行を含むか</param>
        /// <returns></returns>
        public int GetLength(bool inculdeLine)
        {
            // Line indexes are zero-based, so lines - 1 addresses the last logical line.
            var lines = GetLines(true);
            // 最終行の長さ
            int endOfLastLine = GetLineLength(lines - 1, true);
            // The serial index of the end of the last line is the length of the whole text counted
            // with line breaks.
            int textLength = LogicalToSerial(endOfLastLine, lines - 1);
            if(!inculdeLine)
            {
                // One unit is removed per line break, since there are lines - 1 breaks. For
                // example, for "ab", "c" and "def", a serial end of 8 becomes 8 - 2 = 6
                // characters.
                textLength -= (lines - 1);
            }
            return textLength;
        }

        /// <summary>
        /// エディタの文字列を取得
        /// </summary>
        /// <returns></returns>
        public string GetText()
        {
            var lines = GetLines(true);
            // Capacity is the length counted with breaks plus one, which matches the text built
            // below because each break is written as a single "\n".
            StringBuilder text = new StringBuilder(GetLength(true) + 1);
            // All lines but the last are followed by "\n", whatever line ending the document uses.
            // The last line is appended after the loop with no trailing break.
            for (int i = 0; i < lines - 1;i++)
            {
                text.Append(GetLine(i, true));
                text.Append("\n");
            }
            text.Append(GetLine(lines - 1, true));
            return text.ToString();
        }

        /// <summary>
        /// エディタの文字列を高速で取得
        /// </summary>
        /// <returns></returns>
        public string GetTextFast()
        {
            // Documents under 10000 logical lines are read line by line through GetText. Larger
            // ones are read with a single selected-text request instead.
            if (GetLines(true) < 10000)
            {
                return GetText();
            }

            // Selecting everything changes the caret, selection and scroll, so the view is saved
            // first and put back once the text has been read.
            var tmp = GetViewInfo();
            SelectAll();
            var text = GetSelText();
            // The text was already copied into a string by GetSelText, so restoring the selection
            // afterwards does not affect the result.
            RestoreViewInfo(tmp);
            
            return text;
        }

        /// <summary>
        /// エディタに文字列を設定
        /// </summary>
        /// <param name="text"></param>
        public void SetText(string text)
        {
            // The whole text is selected first, so the inserted string goes in at that selection.
            SelectAll();
            InsertString(text);
        }

        /// <summary>
        /// エディタ上でのカーソルの位置を取得
        /// </summary>
        /// <param name="logical">論理行か？</param>
        /// <returns></returns>
        public Point GetCaretPos(bool logical)
        {
            // The editor writes the position into pos through the ref parameter; wParam picks
            // logical or view coordinates.
            var pos = new Point();
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_CARET_POS, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), ref pos);
            return pos;
        }

        /// <summary>
        /// ウィンドウ上でのカーソルの位置を取得
        /// </summary>
        /// <returns></returns>
        public Point GetCaretPosOfScreen()
        {
            var pos = new Point();
            // POS_DEVELOP (2) asks for the caret position in window coordinates instead of text
            // coordinates.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_CARET_POS, (IntPtr)POS_DEVELOP, ref pos);
            return pos;
        }

        /// <summary>
        /// エディタ上でのカーソルの位置を設定
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="logical">論理行か？（falseはタブでの折り返しなど考慮する）</param>
        public void SetCaretPos(int x, int y, bool logical)
        {
            var pos = new Point(x, y);
            // The same coordinate flag as in GetCaretPos picks whether x and y are read as logical
            // or view positions.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_CARET_POS, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), ref pos);
        }

        /// <summary>
        /// エディタ上でのカーソルの位置を設定
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="logical">論理行か？（falseはタブでの折り返しなど考慮する）</param>
        public void SetCaretPos(Point pos, bool logical)
        {
            SetCaretPos(pos.x, pos.y, logical);
        }

        /// <summary>
        /// エディタ上でのカーソルの位置を拡張して設定する
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="extend">選択範囲の拡張をおこなうか</param>
        /// <param name="logical">論理行か？（falseはタブでの折り返しなど考慮する）</param>
        public void SetCaretPosEx(int x, int y, bool extend, bool logical)
        {
            // The extend flag goes into bit 16, above the coordinate flag. For example, extend
            // true with logical true gives (1 << 16) | 1 = 0x10001.
            var info = ((extend ? 1 : 0) << 16) | (logical ? POS_LOGICAL : POS_VIEW);
            var pos = new Point(x, y);
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_CARET_POS, (IntPtr)info, ref pos);
        }

        /// <summary>
        /// エディタ上でのカーソルの位置を拡張して設定する
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="extend">選択範囲の拡張をおこなうか</param>
        /// <param name="logical">論理行か？（falseはタブでの折り返しなど考慮する）</param>
        public void SetCaretPosEx(Point pos, bool extend, bool logical)
        {
            SetCaretPosEx(pos.x, pos.y, extend, logical);
        }

        /// <summary>
        /// エディタ上で行や文字の表示位置を取得する
        /// </summary>
        /// <returns></returns>
        public Point GetScrollPos()
        {
            var pos = new Point();
            // The editor fills pos through the ref parameter; wParam is unused and sent as zero.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SCROLL_POS, IntPtr.Zero, ref pos);
            return new Point(pos.x, pos.y);
        }

        /// <summary>
        /// エディタ上で行や文字の表示位置を設定する
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void SetScrollPos(int x, int y)
        {
            var pt = new Point(x, y);
            // The target position is passed by reference in lParam; wParam is zero.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_SCROLL_POS, IntPtr.Zero, ref pt);
        }

        /// <summary>
        /// 指定した文字位置の行番号を取得する
        /// </summary>
        /// <param name="serialIndex"></param>
        /// <param name="logical"></param>
        /// <returns></returns>
        public int LineFromChar(int serialIndex, bool logical)
        {
            // serialIndex is a character offset counted from the start of the text. The reply is
            // the zero-based line containing it, in the coordinate system chosen by logical.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_LINE_FROM_CHAR, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), (IntPtr)serialIndex);
        }

        /// <summary>
        /// 指定した行の先頭文字位置を取得する
        /// </summary>
        /// <param name="line"></param>
        /// <param name="logical"></param>
        /// <returns></returns>
        public int LineIndex(int line, bool logical)
        {
            // The reverse of LineFromChar: the reply is the serial offset of the first character
            // of the given line.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_LINE_INDEX, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), (IntPtr)line);
        }

        /// <summary>
        /// 指定した座標から文字位置に変換する
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int LogicalToSerial(int x, int y)
        {
            var pos = new Point(x, y);
            // Turns a column and line pair into a serial offset. GetLength and SelectAll rely on
            // this to measure the whole text.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_LOGICAL_TO_SERIAL, IntPtr.Zero, ref pos);
        }

        /// <summary>
        /// 指定した座標から視覚座標を取得する
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public Point LogicalToView(int x, int y)
        {
            var pos = new Point(x, y);
            var result = new Point();
            // Both points travel by reference: the source in wParam and the result, filled by the
            // editor, in lParam.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_LOGICAL_TO_VIEW, ref pos, ref result);
            return result;
        }

        /// <summary>
        /// 指定した文字位置を座標に変換する
        /// </summary>
        /// <param name="serialIndex"></param>
        /// <returns></returns>
        public Point SerialToLogical(int serialIndex)
        {
            var pos = new Point();
            // The offset goes by value in wParam and the editor writes the position into lParam.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SERIAL_TO_LOGICAL, (IntPtr)serialIndex, ref pos);
            return pos;
        }

        /// <summary>
        /// 指定した視覚座標を論理座標に変換する
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public Point ViewToLogical(int x, int y)
        {
            var pos = new Point(x, y);
            var result = new Point();
            // Same two-pointer form as LogicalToView, in the other direction.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_VIEW_TO_LOGICAL, ref pos, ref result);
            return result;
        }

        /// <summary>
        /// ドキュメントが変更されているかどうかを取得する
        /// </summary>
        /// <returns></returns>
        public bool GetModified()
        {
            // Any nonzero reply is reported as modified.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_MODIFIED, IntPtr.Zero, IntPtr.Zero) != IntPtr.Zero;
        }

        /// <summary>
        /// ドキュメントの変更フラグを設定する
        /// </summary>
        /// <param name="modified"></param>
        public void SetModified(bool modified)
        {
            // The flag is sent as 1 or 0 in wParam.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_MODIFIED, (IntPtr)(modified ? 1 : 0), IntPtr.Zero);
        }

        /// <summary>
        /// 選択領域の文字列を取得する
        /// </summary>
        /// <returns></returns>
        public string GetSelText()
        {
            InitBuf();
            // With a zero lParam no text is copied and the reply is a number. The first reply is
            // kept and sent back as wParam in the filling request.
            var flags = (uint)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_TEXT, IntPtr.Zero, IntPtr.Zero);
            // The second bufferless reply is used as the minimum capacity before the buffer is
            // handed over.
            buf.EnsureCapacity((int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_TEXT, IntPtr.Zero, IntPtr.Zero));
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_TEXT, (IntPtr)flags, buf);

            // Converted now, before the shared buffer is reused by another call.
            return buf.ToString();
        }
        /// <summary>
        /// 選択領域の始点座標
        /// </summary>
        /// <param name="logical">falseは、見た目の座標。trueは、論理座標</param>
        /// <returns></returns>
        public Point GetSelStart(bool logical)
        {
            var point = new Point();
            // The editor writes the start point into point; logical false gives view coordinates,
            // which is what GetViewInfo records.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_START, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), ref point);
            return point;
        }

        /// <summary>
        /// 選択領域の終点座標
        /// </summary>
        /// <param name="logical">falseは、見た目の座標。trueは、論理座標</param>
        /// <returns></returns>
        public Point GetSelEnd(bool logical)
        {
            var point = new Point();
            // Same as GetSelStart but for the end point of the selection.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_END, (IntPtr)(logical ? POS_LOGICAL : POS_VIEW), ref point);
            return point;
        }

        /// <summary>
        /// 選択範囲を設定する(相対位置は見た目の座標で指定)
        /// </summary>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="endX"></param>
        /// <param name="endY"></param>
        public void SetSelView(int startX, int startY, int endX, int endY)
        {
            var start = new Point(startX, startY);
            var end = new Point(endX, endY);
            // Start and end travel as two by-reference points in wParam and lParam. Both are view
            // coordinates.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_SEL_VIEW, ref start, ref end);
        }

        /// <summary>
        /// 選択範囲を設定する(相対位置は見た目の座標で指定)
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void SetSelView(Point start, Point end)
        {
            SetSelView(start.x, start.y, end.x, end.y);
        }

        /// <summary>
        /// 選択範囲を設定する(相対位置は論理座標で指定)
        /// </summary>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="endX"></param>
        /// <param name="endY"></param>
        public void SetSelLogical(int startX, int startY, int endX, int endY)
        {
            // Each end is converted from logical to view coordinates on its own, so a selection
            // can be given in logical positions even though only a view-based selection message
            // exists.
            var start = LogicalToView(startX, startY);
            var end = LogicalToView(endX, endY);
            SetSelView(start, end);
        }

        /// <summary>
        /// 選択範囲を設定する(相対位置は論理座標で指定)
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void SetSelLogical(Point start, Point end)
        {
            SetSelLogical(start.x, start.y, end.x, end.y);
        }

        /// <summary>
        /// カーソル位置から指定した文字列分の選択をおこなう（正：下方向、負：上方向）
        /// </summary>
        /// <param name="length"></param>
        public void SetSelLength(int length)
        {
            // A positive length extends the selection forward from the caret and a negative one
            // backward; SelectAll uses this after moving the caret to 0,0.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_SEL_LENGTH, (IntPtr)length, IntPtr.Zero);
        }

        /// <summary>
        /// 現在カーソル位置での選択モードを取得（None, Char, Box）
        /// </summary>
        /// <returns></returns>
        public SEL_TYPE GetSelType()
        {
            var flags = (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_SEL_TYPE, IntPtr.Zero, IntPtr.Zero);
            // Only the low four bits carry the selection mode. For example, a reply of 0x12 masks
            // to 2, which is SEL_TYPE.BOX.
            return (SEL_TYPE)(flags & 0x0F);
        }

        /// <summary>
        /// 範囲を選択する
        /// </summary>
        /// <param name="beginX"></param>
        /// <param name="beginY"></param>
        /// <param name="endX"></param>
        /// <param name="endY"></param>
        /// <param name="logical">論理行か？（true:論理位置、false:見た目の位置）</param>
        /// <param name="box">矩形選択か？</param>
        public void Select(int beginX, int beginY, int endX, int endY, bool logical, bool box)
        {
            // A box on a single row is the same as a normal selection, so it takes the simple
            // path. With logical true the coordinates go through SetSelLogical, otherwise straight
            // to SetSelView.
            if (!box || beginY == endY)
            {
                if (logical)
                {
                    SetSelLogical(beginX, beginY, endX, endY);
                    return;
                }
                SetSelView(beginX, beginY, endX, endY);
                return;
            }

            // 一旦通常の選択をおこなう
            Select(beginX, beginY, endX, endY, logical, false);

            // With box set and the rows differing, keystrokes are injected after the normal
            // selection: Shift and Alt are held while one arrow key and then the opposite arrow
            // are tapped, so the caret ends on the same column. When beginX < endX the first arrow
            // is Left, otherwise Right.
            var keyNext = beginX < endX ? (short)VK_LEFT : (short)VK_RIGHT;
            var keyPrev = keyNext == VK_LEFT ? (short)VK_RIGHT : (short)VK_LEFT;
            // Eight events in press and release order. Both modifiers are released last, so no key
            // is left held down.
            var send_inputs = new SInput[] {
                new SInput(VK_SHIFT, KEYEVENTF_EXTENDEDKEY),
                new SInput(VK_MENU, KEYEVENTF_EXTENDEDKEY),
                new SInput(keyNext, KEYEVENTF_EXTENDEDKEY),
                new SInput(keyNext, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP),
                new SInput(keyPrev, KEYEVENTF_EXTENDEDKEY),
                new SInput(keyPrev, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP),
                new SInput(VK_MENU, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP),
                new SInput(VK_SHIFT, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP)
            };
            // SendInput delivers to whichever window is active, so the editor is activated first.
            // SetActiveWindow returns the previously active window.
            var active = SetActiveWindow(hwnd);
            // The element size must match what SendInput expects for one INPUT record, which is
            // why SInput carries padding.
            SendInput((uint)send_inputs.Length, send_inputs, Marshal.SizeOf(send_inputs[0]));
            // The earlier window is reactivated only when there was one and it was not the editor
            // itself.
            if (active != IntPtr.Zero && active != hwnd)
            {
                SetActiveWindow(active);
            }
        }

        /// <summary>
        /// 範囲を選択する
        /// </summary>
        /// <param name="beginX"></param>
        /// <param name="beginY"></param>
        /// <param name="endX"></param>
        /// <param name="endY"></param>
        /// <param name="logical">論理行か？（true:論理位置、false:見た目の位置）</param>
        /// <param name="selectType">選択タイプ</param>
        public void Select(int beginX, int beginY, int endX, int endY, bool logical, SEL_TYPE selectType)
        {
            if (selectType == SEL_TYPE.NONE)
            {
                // NONE clears the selection by putting the caret at the begin position; the end
                // coordinates are ignored.
                SetCaretPos(beginX, beginY, logical);
                return;
            }
            // CHAR maps to box false and BOX to box true, so the bool overload chooses between
            // plain and box selection.
            Select(beginX, beginY, endX, endY, logical, selectType == SEL_TYPE.BOX);
        }
        /// <summary>
        /// 範囲を選択する
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="logical">論理行か？（true:論理位置、false:見た目の位置）</param>
        /// <param name="box">矩形選択か？</param>
        public void Select(Point begin, Point end, bool logical, bool box)
        {
            // Unpacks both points and defers to the coordinate overload.
            Select(begin.x, begin.y, end.x, end.y, logical, box);
        }
        /// <summary>
        /// 範囲を選択する
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="logical">論理行か？（true:論理位置、false:見た目の位置）</param>
        /// <param name="selectType">選択タイプ</param>
        public void Select(Point begin, Point end, bool logical, SEL_TYPE selectType)
        {
            // Unpacks both points and keeps the SEL_TYPE handling, including NONE placing only the
            // caret.
            Select(begin.x, begin.y, end.x, end.y, logical, selectType);
        }

        /// <summary>
        /// 全てを選択する
        /// </summary>
        /// <returns>文字数</returns>
        public int SelectAll()
        {
            // 最終行
            int lastLine = GetLines(true);
            // 最終行の長さ
            int endOfLastLine = GetLineLength(lastLine - 1, true);
            // The serial end of the last line is the length counted with breaks, as in GetLength
            // with inculdeLine true.
            int textLength = LogicalToSerial(endOfLastLine, lastLine - 1);

            // The caret is moved to the very start in view coordinates, then the selection is
            // extended forward by the whole length.
            SetCaretPos(0, 0, false);
            SetSelLength(textLength);
            // The count includes one unit per line break, so it can exceed the number of visible
            // characters.
            return textLength;
        }

        /// <summary>
        /// 設定されているコンフィグ名を取得する
        /// </summary>
        /// <returns></returns>
        public string[] EnumConfig()
        {
            // With no buffer the reply is the number of characters the list needs.
            int buffer = (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_ENUM_MODE, IntPtr.Zero, IntPtr.Zero);
            char[] stringBuffer = new char[buffer];
            // The same count is sent in wParam so the editor knows how large the char array is.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_ENUM_MODE, (IntPtr)(buffer), stringBuffer);
            // The list is null-separated and ends with two nulls, and the last two characters are
            // dropped before splitting. For example, "A\0B\0\0" (5 chars) becomes "A\0B" and then
            // {"A","B"}.
            string configs = new string(stringBuffer, 0, buffer - 2);

            return configs.Split(new char[1] { '\0' });
        }

        /// <summary>
        /// 現在のモードを取得する
        /// </summary>
        /// <returns></returns>
        public string GetMode()
        {
            InitBuf();
            // MAX_MODE_NAME is 260, below the initial 1024 capacity, so this only grows the buffer
            // if those constants change.
            if (buf.Capacity < MAX_MODE_NAME)
            {
                buf.EnsureCapacity(MAX_MODE_NAME);
            }
            // No capacity is sent in wParam; the editor writes the mode name into the buffer
            // handed over.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_MODE, IntPtr.Zero, buf);
            return buf.ToString();
        }

        /// <summary>
        /// 指定したモードに変更
        /// </summary>
        /// <param name="mode"></param>
        public void SetMode(string mode)
        {
            // The mode name is marshalled as a UTF-16 string in lParam.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_MODE, IntPtr.Zero, mode);
        }

        /// <summary>
        /// アンドゥバッファを全て開放する
        /// </summary>
        public void EmptyUndoBuffer()
        {
            // Takes no arguments; the reply is not used.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_EMPTY_UNDO_BUFFER, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// 文字入力をおこなう
        /// </summary>
        /// <param name="text"></param>
        public void InsertString(string text)
        {
            // The text is marshalled as UTF-16 in lParam and placed at the current caret or
            // selection.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INSERT_STRING, IntPtr.Zero, text);
        }

        /// <summary>
        /// 文字の検索
        /// </summary>
        /// <param name="text"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public bool Find(string text, FIND_FLAG flags)
        {
            // The flags are cast through uint so bit patterns go into wParam unchanged. A nonzero
            // reply means the text was found.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_FIND, (IntPtr)(uint)flags, text) != IntPtr.Zero;
        }

        /// <summary>
        /// 文字の置換え
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public bool Replace(string from, string to, FIND_FLAG flags)
        {
            // Both strings are packed into one buffer, each followed by a null. For example, "a"
            // and "bc" become "a\0bc\0", 5 characters, matching the capacity from.Length +
            // to.Length + 2.
            StringBuilder text = new StringBuilder(from.Length + to.Length + 2);
            text.Append(from);
            text.Append('\0');
            text.Append(to);
            text.Append('\0');

            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_REPLACE, (IntPtr)(uint)flags, text) != IntPtr.Zero;
        }

        /// <summary>
        /// テキスト文字を変換する（全角半角の変換、大文字、小文字の変換など)
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public bool Convert(uint flags)
        {
            // flags is sent unchanged in wParam; CONVERT_FLAG values can be cast to uint for it.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_CONVERT, (IntPtr)flags, IntPtr.Zero) != IntPtr.Zero;
        }

        /// <summary>
        /// 行間を取得する
        /// </summary>
        /// <returns></returns>
        public int GetMargin()
        {
            // Returns the value the editor reports for ME_GET_MARGIN, narrowed to int.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_MARGIN, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// エディタのバージョンを取得する
        /// </summary>
        /// <returns></returns>
        public uint GetVersion()
        {
            // The pointer-sized reply is narrowed to uint.
            return (uint)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_VERSION, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// 再描画
        /// </summary>
        /// <param name="redraw"></param>
        public void SetRedraw(bool redraw)
        {
            // 1 or 0 in wParam turns redrawing on or off; callers pairing false with a later true
            // keep the window repainting.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_REDRAW, (IntPtr)(redraw ? 1 : 0), IntPtr.Zero);
            return;
        }

        /// <summary>
        /// 文字が半角か全角かを判定
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public int IsCharHalfOrFull(char ch)
        {
            // The char travels as its UTF-16 code unit in wParam; the reply is returned as a raw
            // int.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_IS_CHAR_HALF_OR_FULL, (IntPtr)ch, IntPtr.Zero);
        }

        /// <summary>
        /// ドキュメントのパスを取得
        /// </summary>
        /// <returns></returns>
        public string GetDocumentPath()
        {
            InitBuf();
            // ME_INFO takes its sub-request in wParam. No capacity is sent, so the path is written
            // into the shared buffer at its current size.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_GET_FILE_NAME, buf);
            return buf.ToString();
        }

        /// <summary>
        /// 複数編集画面を使用しているかを取得
        /// </summary>
        /// <returns></returns>
        public bool IsCombined()
        {
            // Every ME_INFO wrapper below selects its query with an INFO_CODE value in wParam and
            // passes any argument in lParam.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_IS_WINDOW_COMBINED, IntPtr.Zero) != IntPtr.Zero;
        }

        /// <summary>
        /// 複数編集画面を使うかを設定
        /// </summary>
        /// <param name="combie"></param>
        public void SetCombied(bool combie)
        {
            // The flag goes in lParam as 1 or 0.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_WINDOW_COMBINE, (IntPtr)(combie ? 1 : 0));
        }

        /// <summary>
        /// 表示しているドキュメントの数を取得
        /// </summary>
        /// <returns></returns>
        public int GetDocumentCount()
        {
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_GET_DOC_COUNT, IntPtr.Zero);
        }

        /// <summary>
        /// インデックスから編集画面のハンドルを取得
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public IntPtr GetDocument(int index)
        {
            // The index goes in lParam; the reply is a window handle, IntPtr.Zero when the editor
            // returns none.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_INDEX_TO_DOC, (IntPtr)index);
        }

        /// <summary>
        /// 編集画面のハンドルからインデックスを取得
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        public int GetDocumentIndex(IntPtr hWnd)
        {
            // The reverse of GetDocument: a handle in lParam, an index back.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_DOC_TO_INDEX, hWnd);
        }

        /// <summary>
        /// 現在編集中の編集画面のインデックスを取得
        /// </summary>
        /// <returns></returns>
        public int GetActiveDocumentIndex()
        {
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_GET_ACTIVE_INDEX, IntPtr.Zero);
        }

        /// <summary>
        /// インデックスから編集中の編集画面を設定
        /// </summary>
        /// <param name="index"></param>
        public void SetActiveDocument(int index)
        {
            // Switches documents by index rather than by handle.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_SET_ACTIVE_INDEX, (IntPtr)index);
        }

        /// <summary>
        /// 編集中の編集画面のハンドルを取得
        /// </summary>
        /// <returns></returns>
        public IntPtr GetActiveDocument()
        {
            // Two messages: the active index is read first, then mapped to a handle.
            return GetDocument(GetActiveDocumentIndex());
        }

        /// <summary>
        /// 編集中の編集画面をハンドルから設定
        /// </summary>
        /// <param name="hWnd"></param>
        public void SetActiveDocument(IntPtr hWnd)
        {
            // Handle-based counterpart of the index overload above.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_SET_ACTIVE_DOC, hWnd);
        }

        /// <summary>
        /// 編集中の編集画面を閉じる
        /// </summary>
        public void CloseDocument()
        {
            // Acts on the document being edited, as no index or handle is passed.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_CLOSE_DOC, IntPtr.Zero);
        }
        /// <summary>
        /// 編集中の編集画面を保存
        /// </summary>
        public void SaveDocument()
        {
            // Like CloseDocument, it takes no target and acts on the document being edited.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_SAVE_DOC, IntPtr.Zero);
        }

        /// <summary>
        /// フォント名を取得
        /// </summary>
        /// <returns></returns>
        public string GetFontName()
        {
            InitBuf();
            // Same shared-buffer pattern as GetDocumentPath, with no capacity sent.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_GET_FONT_NAME, buf);
            return buf.ToString();
        }

        /// <summary>
        /// 文字コードセットを取得
        /// </summary>
        /// <returns></returns>
        public string GetCharset()
        {
            InitBuf();
            // The reply text is read from the shared buffer like the font name.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_GET_FONT_CHARSET, buf);
            return buf.ToString();
        }

        /// <summary>
        /// フォントサイズを取得
        /// </summary>
        /// <returns></returns>
        public int GetFontSize()
        {
            // The size is the message reply itself, so no buffer is involved.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_INFO, (IntPtr)(int)INFO_CODE.MI_GET_FONT_SIZE, IntPtr.Zero);
        }

        /// <summary>
        /// 最後に設定されたステータス行の情報を取得
        /// </summary>
        /// <returns></returns>
        public string GetStatus()
        {
            InitBuf();
            // Unlike the ME_INFO text queries, the capacity is sent in wParam so the editor knows
            // how much it may write.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_STATUS, (IntPtr)buf.Capacity, buf);
            // A full buffer may mean the status was cut off. A bufferless request returns the
            // needed size, the buffer is grown, and the request is repeated with the new capacity.
            if (buf.Length == buf.Capacity - 1)
            {
                buf.EnsureCapacity((int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_STATUS, IntPtr.Zero, IntPtr.Zero));
                SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_GET_STATUS, (IntPtr)buf.Capacity, buf);
            }

            return buf.ToString();
        }

        /// <summary>
        /// ステータス行の表示
        /// </summary>
        /// <param name="text"></param>
        public void SetStatus(string text)
        {
            // The text goes in lParam as UTF-16; wParam is zero.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_SET_STATUS, IntPtr.Zero, text);
        }

        /// <summary>
        /// 正規表現にマッチするか調べ、replaceを指定すると置換結果を返す。
        /// </summary>
        /// <param name="size"></param>
        /// <param name="text"></param>
        /// <param name="regex"></param>
        /// <param name="replace"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public MatchRegexResult MatchRegex(int size, string text, string regex, string replace, FIND_FLAG flags)
        {
            InitBuf();

            var info = new MATCH_REGEX_INFO();
            // cbSize is the marshalled size of the struct, which differs between 32-bit and 64-bit
            // processes because of the string pointers.
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.flags = (uint)flags;
            info.regex = regex;
            info.text = text;
            info.replace = replace;
            // The output area is at least as long as the input text. The overload without size
            // passes -1, so text.Length is used there.
            if (size < text.Length)
                size = text.Length;
            if (size > buf.Capacity)
                buf.EnsureCapacity(size);
            // Extending Length to Capacity pads the builder with null characters. The resulting
            // string serves as a writable output area of that many slots.
            buf.Length = buf.Capacity;
            info.result = buf.ToString();
            // cchResult tells the editor how many characters the result area holds. For example,
            // text "abc" with the initial buffer gives 1024.
            info.cchResult = (uint)info.result.Length;

            bool hasMatch = false;
            while (true)
            {
                // info is passed by reference, so after the call its string fields are rebuilt
                // from the native copy, and info.result holds what the editor wrote up to its
                // first null.
                hasMatch = SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_MATCH_REGEX, IntPtr.Zero, ref info) != IntPtr.Zero;
                // The loop ends when there is no match, or when the result is shorter than the
                // output area less its terminating null, so nothing was cut off. Otherwise the area
                // is doubled and the match is run again.
                if (!hasMatch || info.result.Length < info.cchResult - 1)
                {
                    break;
                }
                buf.EnsureCapacity(buf.Capacity * 2);
                buf.Length = buf.Capacity;
                info.result = buf.ToString();
                info.cchResult = (uint)info.result.Length;
            }

            var result = new MatchRegexResult();
            result.hasMatch = hasMatch;
            // When there is no match, the result field is whatever the last call left in
            // info.result.
            result.result = info.result;
            return result;
        }

        /// <summary>
        /// 正規表現にマッチするか調べ、マッチする場合は置換結果を返す。
        /// </summary>
        /// <param name="text"></param>
        /// <param name="regex"></param>
        /// <param name="replace"></param>
        /// <param name="flags"></param>
        /// <returns></returns>

        public MatchRegexResult MatchRegex(string text, string regex, string replace, FIND_FLAG flags)
        {
            // -1 is below any text length, so the output area starts at the text's length or the
            // buffer's capacity, whichever is larger.
            return MatchRegex(-1, text, regex, replace, flags);
        }

        /// <summary>
        /// 正規表現にマッチする箇所を返す
        /// </summary>
        /// <param name="text"></param>
        /// <param name="offset"></param>
        /// <param name="regex"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public FindRegexResult FindRegex(string text, int offset, string regex, FIND_FLAG flags)
        {
            var info = new FIND_REGEX_INFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.flags = (uint)flags;
            info.regex = regex;
            
            var result = new FindRegexResult();

            var unitSize = 2; // UTF-16
            // The text is copied to unmanaged UTF-16 memory because the editor answers with
            // pointers into it, which needs a fixed address.
            var pTexts = Marshal.StringToHGlobalUni(text);
            // The search starts offset characters in. Each UTF-16 unit is 2 bytes, so offset 4
            // moves the pointer 8 bytes.
            info.text = IntPtr.Add(pTexts, offset * unitSize);

            // ポインタを確保
            var ptrSize = IntPtr.Size; //4/8
            // Three pointer-sized slots in one block; start, end and next each point at one slot,
            // where the editor stores a position in the text.
            var pResults = Marshal.AllocHGlobal(ptrSize * 3);
            info.start = pResults;
            info.end = IntPtr.Add(info.start, ptrSize);
            info.next = IntPtr.Add(info.end, ptrSize);

            // Find
            result.hasHit = SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_FIND_REGEX, IntPtr.Zero, ref info) != IntPtr.Zero;
            
            if(result.hasHit)
            {
                // 文字数への変換
                result.start = (int)((Marshal.ReadIntPtr(info.start).ToInt64() - pTexts.ToInt64()) / unitSize);
                result.end = (int)((Marshal.ReadIntPtr(info.end).ToInt64() - pTexts.ToInt64()) / unitSize);
                result.next = (int)((Marshal.ReadIntPtr(info.next).ToInt64() - pTexts.ToInt64()) / unitSize);
            }
            else
            {
                // Without a hit all three positions are 0, so hasHit must be checked before using
                // them.
                result.start = result.end = result.next = 0;
            }

            // Both unmanaged blocks are released only after the result pointers have been read.
            Marshal.FreeHGlobal(pTexts);
            Marshal.FreeHGlobal(pResults);
            return result;
        }

        /// <summary>
        /// 正規表現にマッチする箇所を返す
        /// </summary>
        /// <param name="text"></param>
        /// <param name="regex"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public FindRegexResult FindRegex(string text, string regex, FIND_FLAG flags)
        {
            return FindRegex(text, 0, regex, flags);
        }

        /// <summary>
        /// カスタムバーを作成する
        /// </summary>
        /// <param name="hClientWnd"></param>
        /// <param name="title"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        int CustomBarOpen(IntPtr hClientWnd, string title, BAR_POS pos)
        {
            var info = new CUSTOM_BAR_INFO();
            // cbsize is the marshalled size, and hwndCustomBar is left at its default zero.
            info.cbsize = (uint)Marshal.SizeOf(info);
            info.hwndClient = hClientWnd;
            info.title = title;
            // BAR_POS values 0 to 3 are sent as the position.
            info.iPos = (int)pos;

            // The reply is the bar id, which CustomBarClose takes later.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_CUSTOM_BAR_OPEN, IntPtr.Zero, ref info);
        }
        /// <summary>
        /// カスタムバーを作成する
        /// </summary>
        /// <param name="client"></param>
        /// <param name="title"></param>
        /// <param name="pos"></param>
        /// <param name="isChild"></param>
        /// <returns></returns>
        public int CustomBarOpen(Control client, string title, BAR_POS pos, bool isChild)
        {
            // Reading Handle forces the control's window to be created if it does not exist yet.
            IntPtr hwndClient = client.Handle;
            if (client is Form)
            {
                // Only a Form has its style rewritten: the popup frame, caption, system menu,
                // sizing border and min/max boxes are removed so it can sit inside the bar as a
                // plain panel.
                var style = GetWindowLong(hwndClient, (int)GWL_INDEX.STYLE);
                style &= ~(uint)(WINDOW_STYLE.POPUP | WINDOW_STYLE.CAPTION | WINDOW_STYLE.SYSMENU | WINDOW_STYLE.THICKFRAME | WINDOW_STYLE.MINIMIZEBOX | WINDOW_STYLE.MAXIMIZEBOX);
                // The clip styles keep the form from painting over its siblings and children;
                // CHILD is added only when isChild is true.
                style |= (uint)(WINDOW_STYLE.CLIPSIBLINGS | WINDOW_STYLE.CLIPCHILDREN);
                if (isChild)
                {
                    style |= (uint)WINDOW_STYLE.CHILD;
                }
                SetWindowLong(hwndClient, (int)GWL_INDEX.STYLE, style);
            }

            var retval = CustomBarOpen(hwndClient, title, pos);
            // The control is made visible only when the bar was created with a positive id.
            if (retval > 0)
            {
                client.Visible = true;
            }
            return retval;
        }
        /// <summary>
        /// カスタムバーを作成する
        /// </summary>
        /// <param name="client"></param>
        /// <param name="title"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int CustomBarOpen(Control client, string title, BAR_POS pos)
        {
            // The short overload always asks for a child-style window.
            return CustomBarOpen(client, title, pos, true);
        }

        /// <summary>
        /// カスタムバーのIDを指定して閉じる
        /// </summary>
        /// <param name="barID"></param>
        public void CustomBarClose(int barID)
        {
            // barID is the value returned by CustomBarOpen.
            SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_CUSTOM_BAR_CLOSE, (IntPtr)barID, IntPtr.Zero);
        }

        /// <summary>
        /// ツールバーを作成（クライアントウィンドウ・バー表示のオプション・表示の可否）
        /// </summary>
        /// <param name="hClientWnd"></param>
        /// <param name="flags"></param>
        /// <param name="visible"></param>
        /// <returns></returns>
        int ToolBarOpen(IntPtr hClientWnd, uint flags, bool visible)
        {
            var info = new TOOLBAR_INFO();
            info.cbsize = (uint)Marshal.SizeOf(info);
            info.hwndClient = hClientWnd;
            info.nFlags = flags;
            // The bool becomes a 32-bit 1 or 0 to match the Int32 field.
            info.bVisible = visible ? 1 : 0;

            // The reply is the toolbar id used by ToolBarClose and ToolBarShow.
            return (int)SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_TOOL_BAR_OPEN, IntPtr.Zero, ref info);
        }
        /// <summary>
        /// ツールバーを作成（ツールバーに設定するフォーム・バー表示のオプション・表示の可否）
        /// </summary>
        /// <param name="client"></param>
        /// <param name="flags"></param>
        /// <param name="visible"></param>
        /// <returns></returns>
        public int ToolBarOpen(Control client, uint flags, bool visible)
        {
            IntPtr hwndClient = client.Handle;
            if (client is Form)
            {
                var style = GetWindowLong(hwndClient, (int)GWL_INDEX.STYLE);
                // Same style rewrite as for custom bars, except that CHILD is always added here.
                style &= ~(uint)(WINDOW_STYLE.POPUP | WINDOW_STYLE.CAPTION | WINDOW_STYLE.SYSMENU | WINDOW_STYLE.THICKFRAME | WINDOW_STYLE.MINIMIZEBOX | WINDOW_STYLE.MAXIMIZEBOX);
                style |= (uint)(WINDOW_STYLE.CHILD | WINDOW_STYLE.CLIPSIBLINGS | WINDOW_STYLE.CLIPCHILDREN);
                SetWindowLong(hwndClient, (int)GWL_INDEX.STYLE, style);
            }

            return ToolBarOpen(hwndClient, flags, visible);
        }
        /// <summary>
        /// ツールバーを閉じる
        /// </summary>
        /// <param name="toolbarID"></param>
        /// <returns></returns>
        public bool ToolBarClose(int toolbarID)
        {
            // A nonzero reply means the toolbar was closed.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_TOOL_BAR_CLOSE, (IntPtr)toolbarID, IntPtr.Zero) != IntPtr.Zero;
        }
        /// <summary>
        /// ツールバーの表示を設定
        /// </summary>
        /// <param name="toolbarID"></param>
        /// <param name="visible"></param>
        /// <returns></returns>
        public bool ToolBarShow(int toolbarID, bool visible)
        {
            // The id goes in wParam and the visibility as 1 or 0 in lParam.
            return SendMessage(hwnd, (uint)MESSEAGE_CODE.ME_TOOL_BAR_SHOW, (IntPtr)toolbarID, (IntPtr)(visible ? 1 : 0)) != IntPtr.Zero;
        }
        #endregion

        #region 構造体
        /// <summary>
        /// Sequential x and y ints give the same layout as a Win32 POINT, so it can be passed by
        /// reference to the editor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public int x;
            public int y;

            public Point(int x, int y)
            {
                this.x = x;
                this.y = y;
            }

            public override string ToString()
            {
                // Formats as "x,y", for example "3,10".
                return x.ToString() + "," + y.ToString();
            }

        }
        /// <summary>
        /// Request block for ME_GET_LINE: slot count, coordinate flag and line number, with cch and
        /// yLine pointer-sized to follow the platform word size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct GET_LINE_INFO
        {
            public UIntPtr cch;
            public uint flags;
            public UIntPtr yLine;

            /// <summary>
            /// capacity, logical and line are stored directly; a capacity of 0 makes the request a
            /// length query, as GetLineLength uses it.
            /// </summary>
            public GET_LINE_INFO(int capacity, bool logical, int line)
            {
                this.cch = (UIntPtr)capacity;
                this.flags = logical ? (uint)POS_LOGICAL : (uint)POS_VIEW;
                this.yLine = (UIntPtr)line;
            }
        }
        /// <summary>
        /// Keyboard form of the Win32 INPUT record: type, then the KEYBDINPUT fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SInput
        {
            public Int32 type;
            short wVK;
            short wScan;
            Int32 dwFlags;
            Int32 time;
            UIntPtr dwExtraInfo;
            /// <summary>
            /// The two padding ints extend the keyboard fields to the size of the larger mouse
            /// member of the INPUT union, so Marshal.SizeOf matches what SendInput checks.
            /// </summary>
            Int32 padding1;
            Int32 padding2;

            public SInput(short wVK, Int32 dwFlags)
            {
                // 1 is INPUT_KEYBOARD; only wVK and dwFlags vary, and wScan, time and extra info
                // are left zero.
                this.type = 1;
                this.wVK = wVK;
                this.wScan = 0;
                this.dwFlags = dwFlags;
                this.time = 0;
                this.dwExtraInfo = (UIntPtr)0;
                this.padding1 = this.padding2 = 0;
            }
        }
        /// <summary>
        /// text, start, end and next are raw pointers rather than strings, since FindRegex computes
        /// character positions from their addresses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct FIND_REGEX_INFO
        {
            public uint cbSize;
            public uint flags;
            public string regex;
            public IntPtr text;
            public IntPtr start;
            public IntPtr end;
            public IntPtr next;
        }

        /// <summary>
        /// All string fields are marshalled as UTF-16 because of CharSet.Unicode. result is an
        /// output area whose size cchResult must describe.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct MATCH_REGEX_INFO
        {
            public uint cbSize;
            public uint flags;
            public string regex;
            public string text;
            public string replace;
            public string result;
            public uint cchResult;
        }

        /// <summary>
        /// Sequential layout with UTF-16 title, filled by the private CustomBarOpen.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct CUSTOM_BAR_INFO
        {
            public uint cbsize;
            public IntPtr hwndCustomBar;
            public IntPtr hwndClient;
            public string title;
            public int iPos;
        }

        /// <summary>
        /// Sequential layout filled by the private ToolBarOpen; the bar handle and id fields stay
        /// zero on the way in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct TOOLBAR_INFO
        {
            public uint cbsize;
            public IntPtr hwndTooBar;
            public IntPtr hwndClient;
            public uint nID;
            public uint nFlags;
            public Int32 bVisible;
        }

        /// <summary>
        /// The members take the values 0 to 3 in this order, which CustomBarOpen sends as an int.
        /// </summary>
        public enum BAR_POS
        {
            LEFT,
            TOP,
            RIGHT,
            BOTTOM
        }

        /// <summary>
        /// Starts at 0x1000 and each member without a value is one higher than the one before, so
        /// inserting or reordering members changes the ids sent by ExecCommand.
        /// </summary>
        public enum COMMAND_ID
        {
            MEID_NEW = 0x1000,
            MEID_NEW_PASTE,
            MEID_NEW_PASTE_QUOTES,
            MEID_OPEN,
            MEID_FIND_IN_FILES,
            MEID_SAVE_ALL,
            MEID_SAVE_CLOSE_ALL,
            MEID_CLOSE_ALL,
            MEID_CASCADE,
            MEID_TILE_HORZ,
            MEID_TILE_VERT,
            MEID_MINIMIZE_ALL,
            MEID_CLOSE_TRAY_ICON,
            MEID_FILE_NEW,
            MEID_FILE_OPEN,
            MEID_FILE_CLOSE_OPEN,
            MEID_FILE_SAVE,
            MEID_FILE_SAVE_AS,
            MEID_FILE_SAVE_ALL,
            MEID_FILE_INSERT,
            MEID_FILE_RELOAD_AUTO_SELECT,
            MEID_FILE_RELOAD_UTF16LE,
            MEID_FILE_RELOAD_UTF16BE,
            MEID_FILE_RELOAD_UTF8,
            MEID_FILE_RELOAD_UTF7,
            MEID_FILE_RELOAD_ARABIC,
            MEID_FILE_RELOAD_BALTIC,
            MEID_FILE_RELOAD_CENTRAL_EUROPEAN,
            MEID_FILE_RELOAD_CHINESE_SIMPLIFIED,
            MEID_FILE_RELOAD_CHINESE_TRADITIONAL,
            MEID_FILE_RELOAD_CYRILLIC,
            MEID_FILE_RELOAD_GREEK,
            MEID_FILE_RELOAD_HEBREW,
            MEID_FILE_RELOAD_EUC,
            MEID_FILE_RELOAD_JIS,
            MEID_FILE_RELOAD_SHIFTJIS,
            MEID_FILE_RELOAD_KOREAN,
            MEID_FILE_RELOAD_THAI,
            MEID_FILE_RELOAD_TURKISH,
            MEID_FILE_RELOAD_VIETNAMESE,
            MEID_FILE_RELOAD_WESTERN_EUROPEAN,
            MEID_FILE_LINE_ENDING_CRLF,
            MEID_FILE_LINE_ENDING_CR,
            MEID_FILE_LINE_ENDING_LF,
            MEID_FILE_PRINT,
            MEID_FILE_PRINT_PREVIEW,
            MEID_FILE_SAVE_CLOSE,
            MEID_FILE_CLOSE,
            MEID_FILE_SAVE_CLOSE_ALL,
            MEID_FILE_CLOSE_ALL,
            MEID_EDIT_UNDO,
            MEID_EDIT_REDO,
            MEID_EDIT_CUT,
            MEID_EDIT_COPY,
            MEID_EDIT_PASTE,
            MEID_EDIT_COPY_QUOTES,
            MEID_EDIT_DELETE,
            MEID_EDIT_SELECT_ALL,
            MEID_EDIT_DATE_TIME,
            MEID_EDIT_GO_TO_LINE,
            MEID_EDIT_GO_TO_FILE,
            MEID_EDIT_READ_ONLY,
            MEID_EDIT_INSERT_NEW_LINES,
            MEID_EDIT_REMOVE_NEW_LINES,
            MEID_EDIT_SPLIT_LINES,
            MEID_EDIT_JOIN_LINES,
            MEID_EDIT_UPPER_CASE,
            MEID_EDIT_LOWER_CASE,
            MEID_EDIT_CAPITALIZE,
            MEID_EDIT_HALF_WIDTH,
            MEID_EDIT_FULL_WIDTH,
            MEID_EDIT_TABIFY,
            MEID_EDIT_UNTABIFY,
            MEID_EDIT_INDENT,
            MEID_EDIT_UNINDENT,
            MEID_EDIT_RECONVERT,
            MEID_EDIT_BASE64_DECODE,
            MEID_EDIT_INSERT,
            MEID_EDIT_TOGGLE_BOOKMARK,
            MEID_EDIT_NEXT_BOOKMARK,
            MEID_EDIT_PREV_BOOKMARK,
            MEID_EDIT_CLEAR_BOOKMARK,
            MEID_EDIT_TOGGLE_SPELL,
            MEID_EDIT_NEXT_SPELL,
            MEID_EDIT_PREV_SPELL,
            MEID_SEARCH_FIND,
            MEID_SEARCH_NEXT,
            MEID_SEARCH_PREV,
            MEID_SEARCH_NEXT_WORD,
            MEID_SEARCH_PREV_WORD,
            MEID_SEARCH_REPLACE,
            MEID_SEARCH_ERASE_FIND_HIGHLIGHT,
            MEID_SEARCH_FIND_IN_FILES,
            MEID_SEARCH_REPLACE_IN_FILES,
            MEID_SEARCH_GOOGLE,
            MEID_SEARCH_WIKIPEDIA,
            MEID_VIEW_MODE_CUSTOMIZE,
            MEID_VIEW_INVERT_COLOR,
            MEID_VIEW_WRAP_NONE,
            MEID_VIEW_WRAP_BY_CHAR,
            MEID_VIEW_WRAP_BY_WINDOW,
            MEID_VIEW_SHOW_LINE_NUMBERS,
            MEID_VIEW_SHOW_RULER,
            MEID_VIEW_SHOW_CRLF,
            MEID_VIEW_SHOW_WRAP,
            MEID_VIEW_SHOW_EOF,
            MEID_VIEW_SHOW_TABS,
            MEID_VIEW_SHOW_SB_SPACES,
            MEID_VIEW_SHOW_DB_SPACES,
            MEID_VIEW_CRLF_DIFFERENT,
            MEID_VIEW_STANDARD_BAR,
            MEID_VIEW_MACROS_BAR,
            MEID_VIEW_PLUGINS_BAR,
            MEID_VIEW_TOOLS_BAR,
            MEID_VIEW_TOOL_BAR_TITLES,
            MEID_VIEW_LOCK_TOOL_BARS,
            MEID_VIEW_TOOL_BAR_CUSTOMIZE,
            MEID_VIEW_STATUS_BAR,
            MEID_VIEW_INC_FONT_SIZE,
            MEID_VIEW_DEC_FONT_SIZE,
            MEID_VIEW_FONT_CUSTOMIZE,
            MEID_MACROS_RECORD,
            MEID_MACROS_RUN,
            MEID_MACROS_SAVE,
            MEID_MACROS_EDIT,
            MEID_MACROS_SELECT,
            MEID_MACROS_SELECT_THIS,
            MEID_MACROS_CUSTOMIZE,
            MEID_TOOLS_OPTIONS,
            MEID_TOOLS_COMPLETION,
            MEID_TOOLS_SQL_FORMAT,
            MEID_TOOLS_XML_FORMAT,
            MEID_TOOLS_PLUGIN_CUSTOMIZE,
            MEID_TOOLS_TOOL_CUSTOMIZE,
            MEID_TOOLS_POPUP_MENU_CUSTOMIZE,
            MEID_WINDOW_ALWAYS_TOP,
            MEID_WINDOW_SPLIT,
            MEID_WINDOW_NEXT_PANE,
            MEID_WINDOW_PREV_PANE,
            MEID_WINDOW_ACTIVE_PANE,
            MEID_WINDOW_COMBINE,
            MEID_WINDOW_CASCADE,
            MEID_WINDOW_TILE_HORZ,
            MEID_WINDOW_TILE_VERT,
            MEID_WINDOW_MINIMIZE_ALL,
            MEID_WINDOW_NEXT,
            MEID_WINDOW_PREV,
            MEID_HELP_ONLINE,
            MEID_HELP_KEYBOARD_MAP,
            MEID_HELP_ABOUT,
            /// <summary>
            /// The MEID_MY_* members carry explicit values set apart from the running sequence.
            /// </summary>
            MEID_MY_DICTS = 0x1000,
            MEID_MY_MODES = 0x1400,
            MEID_MY_MACROS = 0x1800,
            MEID_MY_PLUGINS = 0x1C00,
            MEID_MY_TOOLS = 0x2000
        }

        /// <summary>
        /// The low values 0 to 4 are alternatives, while SELECT_ALL sits in a separate bit at 0x100
        /// and can be ORed with one of them.
        /// </summary>
        public enum CONVERT_FLAG
        {
            MAKE_LOWER = 0,		///小文字にする
            MAKE_UPPER = 1,		///大文字にする
            HAN_TO_ZEN = 2,		///全角にする
            ZEN_TO_HAN = 3,		///半角にする
            CAPITALIZE = 4,		///単語先頭が大文字にする
            SELECT_ALL = 0x100
        }

        /// <summary>
        /// Each member is a distinct bit, so several options can be combined with | before they are
        /// cast to uint for wParam.
        /// </summary>
        [Flags]
        public enum FIND_FLAG
        {
            NEXT = 0x1,  ///検索ダイアログの「次を検索」ボタン
            REPLACE_ALL = 0x2,  ///検索ダイアログの「全てを置換え」ボタン
            OPEN_DOC = 0x4,  ///検索ダイアログの「ドキュメントを開いて置換え」チェック
            MATCH_CASE = 0x8,  ///検索ダイアログの「英字の大文字小文字を区別」チェック
            RECURSIVE = 0x10,  ///検索ダイアログの「サブフォルダも再帰的に検索」チェック
            REG_EXP = 0x20,  ///検索ダイアログの「正規表現」チェック
            ONLY_WORD = 0x40,  ///検索ダイアログの「ワードのみ」チェック
            AROUND = 0x80,  ///検索ダイアログの「先頭（または末尾）に戻って検索」チェック
            REPLACE_SEL_ONLY = 0x100, ///検索ダイアログの「選択範囲内置換え」チェック
            CLOSE = 0x200, ///検索ダイアログの閉じるボタンを押す
            FILENAMES_ONLY = 0x400, ///検索ダイアログの「ファイル名のみ表示」チェック
            REPLACE_BACKUP = 0x800  ///検索ダイアログの「置換え時自動でバックアップを作る」チェック
        }


        /// <summary>
        /// Matches the low four bits that GetSelType masks out of the ME_GET_SEL_TYPE reply.
        /// </summary>
        public enum SEL_TYPE
        {
            NONE = 0,
            CHAR = 1,
            BOX = 2
        }


        /// <summary>
        /// Holds a selection and scroll position in view coordinates as captured by GetViewInfo.
        /// Being a class, it is shared by reference when passed around.
        /// </summary>
        public class ViewInfo
        {
            public Point Begin;
            public Point End;
            public SEL_TYPE SelectType;
            public Point Scroll;
        }

        /// <summary>
        /// Returned by MatchRegex: hasMatch tells whether the pattern matched, and result is what
        /// the editor wrote to the output area.
        /// </summary>
        public struct MatchRegexResult
        {
            public bool hasMatch;
            public string result;
        }
        
        /// <summary>
        /// Character positions from FindRegex, counted from the start of the whole text; all are
        /// zero when hasHit is false.
        /// </summary>
        public struct FindRegexResult
        {
            public bool hasHit;
            public int start;
            public int end;
            public int next;
        }

        /// <summary>
        /// Win32 GWL_* indexes; only STYLE is used, with GetWindowLong and SetWindowLong.
        /// </summary>
        enum GWL_INDEX
        {
            WNDPROC = -4,
            HINSTANCE = -6,
            HWNDPARENT = -8,
            STYLE = -16,
            EXSTYLE = -20,
            USERDATA = -21,
            ID = -12
        }

        /// <summary>
        /// Win32 WS_* style bits as uint, so they can be masked against GetWindowLong's value.
        /// </summary>
        [Flags]
        enum WINDOW_STYLE : uint
        {
            OVERLAPPED = 0x00000000,
            POPUP = 0x80000000u,
            CHILD = 0x40000000u,
            MINIMIZE = 0x20000000u,
            VISIBLE = 0x10000000u,
            DISABLED = 0x08000000u,
            CLIPSIBLINGS = 0x04000000u,
            CLIPCHILDREN = 0x02000000u,
            MAXIMIZE = 0x01000000u,
            /// <summary>
            /// CAPTION is the union of BORDER and DLGFRAME, so clearing it also clears both of
            /// those bits.
            /// </summary>
            CAPTION = 0x00C00000u, /* WS_BORDER | WS_DLGFRAME  */
            BORDER = 0x00800000u,
            DLGFRAME = 0x00400000u,
            VSCROLL = 0x00200000u,
            HSCROLL = 0x00100000u,
            SYSMENU = 0x00080000u,
            THICKFRAME = 0x00040000u,
            GROUP = 0x00020000u,
            TABSTOP = 0x00010000u,
            MINIMIZEBOX = 0x00020000u,
            MAXIMIZEBOX = 0x00010000u
        }
        #endregion

        #region 送信メッセージ
        /// <summary>
        /// ME_NEW equals ME_FIRST (0x0800) and each following member is one higher. The order of
        /// members defines the message numbers the editor receives, so inserting or moving one
        /// shifts every later code.
        /// </summary>
        private enum MESSEAGE_CODE
        {
            WM_USER = 0x0400,
            ME_FIRST = 0x0800,
            ME_NEW = ME_FIRST,
            ME_GET_CMD_ID,
            ME_QUERY_STATUS,
            ME_GET_SEL_TEXT,
            ME_GET_LINES,
            ME_GET_LINE,
            ME_GET_CARET_POS,
            ME_GET_SCROLL_POS,
            ME_LINE_FROM_CHAR,
            ME_LINE_INDEX,
            ME_LOAD_FILE,
            ME_LOGICAL_TO_SERIAL,
            ME_LOGICAL_TO_VIEW,
            ME_SAVE_FILE,
            ME_SERIAL_TO_LOGICAL,
            ME_SET_CARET_POS,
            ME_SET_SCROLL_POS,
            ME_VIEW_TO_LOGICAL,
            ME_EXEC_COMMAND,
            ME_GET_MODIFIED,
            ME_SET_MODIFIED,
            ME_GET_SEL_START,
            ME_GET_SEL_END,
            ME_SET_SEL_LENGTH,
            ME_GET_MODE,
            ME_SET_MODE,
            ME_EMPTY_UNDO_BUFFER,
            ME_INSERT_STRING,
            ME_SET_SEL_VIEW,
            ME_FIND,
            ME_REPLACE,
            ME_SET_STATUS,
            ME_CONVERT,
            ME_GET_MARGIN,
            ME_GET_VERSION,
            ME_REDRAW,
            ME_GET_SEL_TYPE,
            ME_IS_CHAR_HALF_OR_FULL,
            ME_INFO,
            ME_GET_STATUS,
            ME_CUSTOM_BAR_OPEN,
            ME_CUSTOM_BAR_CLOSE,
            ME_MATCH_REGEX,
            ME_FIND_REGEX,
            ME_ENUM_MODE,
            ME_TOOL_BAR_OPEN,
            ME_TOOL_BAR_CLOSE,
            ME_TOOL_BAR_SHOW,
            ME_LAST = 0x8FF
        }

        /// <summary>
        /// Coordinate selectors sent as wParam or flags: 0 for view positions, 1 for logical
        /// positions, and 2 for the window-relative caret query.
        /// </summary>
        private static int POS_VIEW = 0;
        private static int POS_LOGICAL = 1;
        private static int POS_DEVELOP = 2;

        /// <summary>
        /// Win32 GW_CHILD, used by GetNotePadHandle to reach the first child window.
        /// </summary>
        const uint GW_CHILD = 5;
        /// <summary>
        /// Starting capacity of the shared buffer; GetLine grows it only when a line fills it.
        /// </summary>
        static int INIT_BUF_SIZE = 1024;
        const int MAX_CLASS_NAME = 16;
        static int MAX_MODE_NAME = 260;
        /// <summary>
        /// GetEditorHandles keeps only top-level windows whose class name is exactly this string.
        /// </summary>
        private const string CHILD_FORM_CLASS_NAME = "TChildForm";
        /// <summary>
        /// Win32 virtual-key codes for Shift, Alt, Left and Right, used for the box-selection
        /// keystrokes.
        /// </summary>
        private const short VK_SHIFT = 0x10;
        private const short VK_MENU = 0x12;
        private const short VK_LEFT = 0x25;
        private const short VK_RIGHT = 0x27;
        /// <summary>
        /// Win32 KEYEVENTF_* bits: every injected key is marked extended, and release events add
        /// KEYUP.
        /// </summary>
        private const int KEYEVENTF_EXTENDEDKEY = 0x0001;
        private const int KEYEVENTF_KEYUP = 0x0002;

        #endregion

        #region windowsAPI

        /// <summary>
        /// All SendMessage overloads bind to SendMessageW and differ only in how wParam and lParam
        /// are marshalled. CharSet.Unicode makes strings and builders travel as UTF-16.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, UIntPtr lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, StringBuilder lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SetWindowLongW")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, UInt32 dwNewLong);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetWindowLongW")]
        static extern UInt32 GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetWindow")]
        static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetClassNameW")]
        static extern int GetClassName(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowThreadProcessId")]
        static extern int GetWindowThreadProcessId(IntPtr hWnd, out IntPtr lpdwProcessId);

        /// <summary>
        /// Returns nonzero when enumeration ran to the end; GetEditorHandles ignores the result.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "EnumWindows")]
        static extern int EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);
        /// <summary>
        /// Callback for EnumWindows; a nonzero return continues the enumeration. The delegate only
        /// needs to live for the length of the synchronous call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        delegate int EnumWindowsProc(IntPtr hWnd, int lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, out bool lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, ref GET_LINE_INFO info, StringBuilder text);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, ref GET_LINE_INFO info, IntPtr lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref Point lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, ref Point wParam, ref Point lParam);

        /// <summary>
        /// Returns the number of events inserted; Select does not check it.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendInput")]
        static extern IntPtr SendInput(uint nInputs, SInput[] pInputs, int cbSize);

        /// <summary>
        /// Returns the previously active window, which Select uses to give focus back.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SetActiveWindow")]
        static extern IntPtr SetActiveWindow(IntPtr hWnd);

        /// <summary>
        /// The char array is filled in place by the editor, as EnumConfig relies on.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, char[] lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref MATCH_REGEX_INFO info);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref FIND_REGEX_INFO info);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref CUSTOM_BAR_INFO lParam);

        [DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref TOOLBAR_INFO lParam);

        /// <summary>
        /// Sub-requests for ME_INFO, sent in wParam. They start at 256 and each following member is
        /// one higher, so their order fixes the values.
        /// </summary>
        private enum INFO_CODE
        {
            MI_GET_FILE_NAME = 256,	///			1.ファイルパス、ファイル名
            MI_GET_APP_VERSION,		///			2.エディタのバージョン
            MI_IS_WINDOW_COMBINED,	///			3.複数編集画面ウィンドウかどうか
            MI_WINDOW_COMBINE,		///			4.複数編集画面ウィンドウにするかどうか
            MI_GET_DOC_COUNT,		///			5.表示している編集画面の数
            MI_INDEX_TO_DOC,		///			6.インデックス番号から編集画面のハンドル
            MI_DOC_TO_INDEX,		///			7.編集画面のハンドルからインデックス番号
            MI_GET_ACTIVE_INDEX,	///			8.現在編集中の編集画面のインデックス
            MI_SET_ACTIVE_INDEX,	///			9.編集中にするインデックス
            MI_GET_ACTIVE_DOC,	///			10.現在編集中の編集画面のハンドル
            MI_SET_ACTIVE_DOC,	///			11.編集中にするハンドル
            MI_CLOSE_DOC,		///			12.編集画面を閉じる
            MI_SAVE_DOC,		///			13.編集画面を保存する
            MI_GET_FONT_NAME,		///			14.フォント名
            MI_GET_FONT_CHARSET,	///			15.フォントのキャラクタセット
            MI_GET_FONT_SIZE,		///			16.文字のサイズ
            MI_GET_TEXT_COLOR,	///			17.文字の色
            MI_GET_BACK_COLOR		///			18.背景色
        }

        #endregion
    }
}
