// Stand-in for Windows' part: the native stand-in (stubs/native/win32.c) hands every User32 and
// IMM32 call here, and this class answers it for the stand-in editor's windows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace StandIn
{
    public partial class EditorWindow
    {
        enum Win32
        {
            SendMessageW, GetWindow, GetClassNameW, GetWindowThreadProcessId, EnumWindows, GetWindowLongW,
            SetWindowLongW, SendInput, SetActiveWindow, MessageBoxW, ImmGetContext, ImmGetCompositionStringW,
            ImmReleaseContext
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr Callback(int function, IntPtr a, IntPtr b, IntPtr c, IntPtr d);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        delegate int EnumWindowsProc(IntPtr hWnd, int lParam);

        [DllImport("User32.dll")]
        static extern void StandInSetCallback(Callback callback);

        const int GW_CHILD = 5, GWL_STYLE = -16, KEYEVENTF_KEYUP = 2, VK_SHIFT = 0x10, VK_MENU = 0x12;
        const uint WS_OVERLAPPEDWINDOW = 0x00CF0000, WS_CHILD_VISIBLE = 0x50000000;

        static Callback callback;
        public static EditorWindow Current;

        public readonly List<string> MessageBoxes = new List<string>();
        public string ImeResult = "";
        public readonly HashSet<int> KeysDown = new HashSet<int>();
        public IntPtr ActiveWindow;
        // Kept by control: Mono gives a form a new handle when it is docked.
        readonly Dictionary<object, uint> styles = new Dictionary<object, uint>();

        // The native stand-in has one callback: the window made last answers.
        void Register()
        {
            Current = this;
            if (callback == null)
            {
                callback = (function, a, b, c, d) => Current.Call((Win32)function, a, b, c, d);
                StandInSetCallback(callback);
            }
        }

        IntPtr Call(Win32 function, IntPtr a, IntPtr b, IntPtr c, IntPtr d)
        {
            switch (function)
            {
                case Win32.SendMessageW:
                    return Message((uint)b, c, d);
                case Win32.GetWindow:
                    Document doc = Documents.Find(x => x.Frame == a);
                    // Only GW_CHILD on a document frame gives a window here; any other command or
                    // window gives zero, unlike Windows, which also answers the other GW_
                    // commands.
                    return (int)b == GW_CHILD && doc != null ? doc.View : IntPtr.Zero;
                case Win32.GetClassNameW:
                    return (IntPtr)Copy(ClassName(a), b, (int)c);
                case Win32.GetWindowThreadProcessId:
                    if (ClassName(a) == "")
                    {
                        return IntPtr.Zero;
                    }
                    // Returns 1 instead of the thread id, and writes the process id without
                    // checking the pointer for null, which Windows allows.
                    Marshal.WriteInt32(b, Process.GetCurrentProcess().Id);
                    return (IntPtr)1;
                case Win32.EnumWindows:
                    // Mono hands back the caller's own delegate here, so it is called by its arguments.
                    Delegate proc = Marshal.GetDelegateForFunctionPointer(a, typeof(EnumWindowsProc));
                    var windows = new List<IntPtr> { Handle };
                    windows.AddRange(Documents.ConvertAll(x => x.Frame));
                    foreach (IntPtr window in windows)
                    {
                        if ((int)proc.DynamicInvoke(window, (int)b) == 0)
                        {
                            break;
                        }
                    }
                    // Returns 1 even when the callback stopped the walk, where Windows returns
                    // zero, and only the main form and document frames are walked, not every
                    // top-level window.
                    return (IntPtr)1;
                case Win32.GetWindowLongW:
                    return (IntPtr)(int)((int)b == GWL_STYLE ? Style(a) : 0);
                case Win32.SetWindowLongW:
                    if ((int)b != GWL_STYLE)
                    {
                        return IntPtr.Zero;
                    }
                    uint old = Style(a);
                    // Only records the style; the control itself is left as it was, unlike
                    // Windows, which applies the new style.
                    styles[(object)Control.FromHandle(a) ?? a] = (uint)(long)c;
                    return (IntPtr)(int)old;
                case Win32.SendInput:
                    for (int i = 0; i < (int)a; i++)
                    {
                        IntPtr input = b + i * (int)c;
                        if (Marshal.ReadInt32(input) == 1)
                        {
                            Key(Marshal.ReadInt16(input, 4), (Marshal.ReadInt32(input, 8) & KEYEVENTF_KEYUP) == 0);
                        }
                    }
                    return a;
                case Win32.SetActiveWindow:
                    IntPtr previous = ActiveWindow;
                    ActiveWindow = a;
                    return previous;
                // Prints the text and returns 1 (IDOK) without showing a box or waiting, unlike
                // Windows.
                case Win32.MessageBoxW:
                    string shown = Marshal.PtrToStringUni(c) + ": " + Marshal.PtrToStringUni(b);
                    Console.WriteLine(shown);
                    MessageBoxes.Add(shown);
                    return (IntPtr)1;
                case Win32.ImmGetContext:
                    return (IntPtr)1;
                case Win32.ImmGetCompositionStringW:
                    // Sizes in bytes; a null buffer asks for the size.
                    if (c == IntPtr.Zero || d == IntPtr.Zero)
                    {
                        return (IntPtr)(ImeResult.Length * 2);
                    }
                    int count = Math.Min(ImeResult.Length, (int)d / 2);
                    Marshal.Copy(ImeResult.ToCharArray(), 0, c, count);
                    return (IntPtr)(count * 2);
                default:
                    return (IntPtr)1;
            }
        }

        string ClassName(IntPtr window)
        {
            if (window == Handle)
            {
                return "TMainForm";
            }
            foreach (Document doc in Documents)
            {
                if (window == doc.Frame || window == doc.View)
                {
                    return window == doc.Frame ? "TChildForm" : "TNotePad";
                }
            }
            Control control = Control.FromHandle(window);
            return control == null ? "" : control.GetType().Name;
        }

        uint Style(IntPtr window)
        {
            uint style;
            if (styles.TryGetValue((object)Control.FromHandle(window) ?? window, out style))
            {
                return style;
            }
            return Control.FromHandle(window) is Form ? WS_OVERLAPPEDWINDOW : WS_CHILD_VISIBLE;
        }

        // An arrow pressed while Shift and Alt are down moves the caret and makes the selection a box.
        void Key(int key, bool down)
        {
            if (!down)
            {
                KeysDown.Remove(key);
                return;
            }
            KeysDown.Add(key);
            if (key >= (int)Keys.Left && key <= (int)Keys.Down && KeysDown.Contains(VK_SHIFT) && KeysDown.Contains(VK_MENU))
            {
                int dx = key == (int)Keys.Left ? -1 : key == (int)Keys.Right ? 1 : 0;
                int dy = key == (int)Keys.Up ? -1 : key == (int)Keys.Down ? 1 : 0;
                Doc.Select(Doc.Anchor, new Point(Doc.Caret.X + dx, Doc.Caret.Y + dy), true);
                Changed();
            }
        }

        // A zero size or null buffer asks for the size with the null; otherwise at most size - 1
        // characters are copied and terminated.
        static int Copy(string text, IntPtr buffer, int size)
        {
            if (buffer == IntPtr.Zero || size <= 0)
            {
                return text.Length + 1;
            }
            int count = Math.Min(text.Length, size - 1);
            Marshal.Copy(text.ToCharArray(), 0, buffer, count);
            Marshal.WriteInt16(buffer, count * 2, 0);
            return count;
        }
    }
}
