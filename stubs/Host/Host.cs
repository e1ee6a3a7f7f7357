// Stand-in for the editor program: opens the stand-in editor's window, loads every Plugins/*.dll
// as a bridge (exports found by name on Module1, called through function pointers), then reads
// typed commands, one a line, from standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Mery.DotNetLib;
using StandIn;

public unsafe class Bridge
{
    // The editor's plug-in protocol, as the bridge's Module1 names it.
    public const uint EVENT_CREATE_FRAME = 0x4, MP_GET_NAME = 0x902, MP_GET_VERSION = 0x903, MP_PRE_TRANSLATE_MSG = 0x904;
    public const uint WM_KEYDOWN = 0x100, WM_CHAR = 0x102, WM_SYSKEYDOWN = 0x104, WM_IME_COMPOSITION = 0x10F, GCS_RESULTSTR = 0x800;

    [StructLayout(LayoutKind.Sequential)]
    struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public UIntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public int x, y;
    }

    readonly EditorWindow editor;
    public readonly Plugin Plugin;
    readonly Type module;

    public Bridge(EditorWindow editor, string path)
    {
        this.editor = editor;
        Assembly assembly = Assembly.LoadFrom(path);
        // Mono gives every copy of one assembly the first copy's statics, so one bridge a process.
        if (assembly.Location != Path.GetFullPath(path))
        {
            throw new NotSupportedException(path + ": skipped, a copy of " + assembly.Location + " is loaded already");
        }
        module = assembly.GetType("Module1", true);
        Plugin = new Plugin { Instance = Marshal.GetHINSTANCE(assembly.ManifestModule) };
        Plugin.AdvancedMessageProcess = (msg, w, l) => ((delegate*<IntPtr, uint, uint, int, void>)Export("AdvancedMessageProcess"))(editor.Handle, msg, w, l);
        editor.Plugins.Add(Plugin);
        // What loading the DLL does: the module's start-up.
        RuntimeHelpers.RunClassConstructor(module.TypeHandle);
        Plugin.Name = Text(MP_GET_NAME);
    }

    public IntPtr Export(string name)
    {
        editor.CurrentPlugin = Plugin;
        return module.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).MethodHandle.GetFunctionPointer();
    }

    public int Id(string name)
    {
        return ((delegate*<int>)Export(name))();
    }

    public int Proc(uint msg, uint wParam, void* lParam)
    {
        return ((delegate*<IntPtr, uint, uint, void*, int>)Export("PluginProc"))(editor.Handle, msg, wParam, lParam);
    }

    public string Text(uint msg)
    {
        char* buffer = stackalloc char[260];
        buffer[0] = '\0';
        Proc(msg, 260, buffer);
        return new string(buffer);
    }

    public bool Translate(uint message, uint wParam, int lParam)
    {
        // MSG.time and its point stay zero here, whereas Windows fills them in when a message is
        // taken from the queue.
        MSG msg = new MSG { hwnd = editor.Doc.View, message = message, wParam = (UIntPtr)wParam, lParam = (IntPtr)lParam };
        return Proc(MP_PRE_TRANSLATE_MSG, 0, &msg) != 0;
    }

    public void Events(uint events)
    {
        ((delegate*<IntPtr, uint, int, void>)Export("OnEvents"))(editor.Handle, events, 0);
    }

    public void Command()
    {
        ((delegate*<IntPtr, void>)Export("OnCommand"))(editor.Handle);
    }

    public bool Status(out bool check)
    {
        int checkedValue = 0;
        bool enabled = ((delegate*<IntPtr, int*, int>)Export("QueryStatus"))(editor.Handle, &checkedValue) != 0;
        check = checkedValue != 0;
        return enabled;
    }
}

static class Host
{
    static EditorWindow editor;
    static readonly List<Bridge> bridges = new List<Bridge>();

    [STAThread]
    static void Main(string[] args)
    {
        editor = new EditorWindow();
        string plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
        string[] files = Directory.GetFiles(plugins, "*.dll");
        Array.Sort(files, StringComparer.Ordinal);
        foreach (string file in files)
        {
            try
            {
                Load(file);
            }
            catch (NotSupportedException e)
            {
                Console.WriteLine(e.Message);
            }
        }
        editor.Shown += (sender, e) => new Thread(ReadCommands) { IsBackground = true }.Start();
        Application.Run(editor);
    }

    static void Load(string file)
    {
        Bridge bridge = new Bridge(editor, file);
        bridges.Add(bridge);
        bridge.Events(Bridge.EVENT_CREATE_FRAME);
        Console.WriteLine("plug-in {0}: {1} {2} (menu text {3}, status message {4}, icon {5})", bridges.Count - 1,
            Path.GetFileNameWithoutExtension(file), bridge.Plugin.Name + " " + bridge.Text(Bridge.MP_GET_VERSION),
            bridge.Id("GetMenuTextID"), bridge.Id("GetStatusMessageID"), bridge.Id("GetIconID"));
    }

    static void ReadCommands()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string command = line.Trim();
            if (command != "" && !command.StartsWith("#"))
            {
                editor.Invoke((Action)(() => Run(command)));
            }
        }
        editor.Invoke((Action)editor.Close);
    }

    static void Run(string line)
    {
        string[] words = line.Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1] : "";
        string[] a = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        Editor lib = new Editor(editor.Handle);
        try
        {
            switch (words[0])
            {
                case "open": Print(lib.LoadFile(Path.GetFullPath(rest), false)); break;
                case "save": Print(lib.SaveFile(Path.GetFullPath(rest))); break;
                case "select":
                    lib.Select(new Editor.Point(int.Parse(a[0]), int.Parse(a[1])), new Editor.Point(int.Parse(a[2]), int.Parse(a[3])), true, a.Length > 4 && a[4] == "box");
                    break;
                case "type":
                    foreach (char ch in Regex.Unescape(rest))
                    {
                        // Each character reaches the plug-ins as a bare WM_CHAR with no key-down
                        // before it. In Windows, TranslateMessage makes WM_CHAR from a key press.
                        if (!Translate(Bridge.WM_CHAR, ch, 1))
                        {
                            editor.Doc.Insert(ch.ToString());
                        }
                    }
                    break;
                case "ime":
                    editor.ImeResult = rest;
                    // wParam is 0 here, whereas Windows sends the latest changed character in
                    // wParam with WM_IME_COMPOSITION.
                    if (!Translate(Bridge.WM_IME_COMPOSITION, 0, (int)Bridge.GCS_RESULTSTR))
                    {
                        editor.Doc.Insert(rest);
                    }
                    break;
                // "key" sends lParam 1, a repeat count of one, with scan code bits 16 to 23 left
                // zero, where Windows puts the key's scan code. "syskey" adds only the Alt bit 29.
                case "key": Print(Translate(Bridge.WM_KEYDOWN, Key(rest), 1)); break;
                case "syskey": Print(Translate(Bridge.WM_SYSKEYDOWN, Key(rest), 1 | 1 << 29)); break;
                case "mousedown": Mouse("mousedown", MouseButtons.Left); break;
                case "mouseup": Mouse("mouseup", MouseButtons.None); break;
                case "command": bridges[int.Parse(rest)].Command(); break;
                case "status":
                    bool check;
                    bool enabled = bridges[int.Parse(rest)].Status(out check);
                    Console.WriteLine((enabled ? "enabled" : "disabled") + (check ? ", checked" : ""));
                    break;
                case "click": Print(editor.ClickPane(int.Parse(a[0]), false, int.Parse(a[1]), int.Parse(a[2]))); break;
                case "menu": Print(editor.ClickPane(int.Parse(a[0]), true, int.Parse(a[1]), int.Parse(a[2]))); break;
                case "show": Show(); break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Console.WriteLine("bad command: " + line + " (" + e.Message + ")");
        }
        editor.Changed();
    }

    static uint Key(string name)
    {
        return name.StartsWith("0x") ? System.Convert.ToUInt32(name, 16) : (uint)(Keys)Enum.Parse(typeof(Keys), name, true);
    }

    // Every plug-in sees the message until one handles it.
    static bool Translate(uint message, uint wParam, int lParam)
    {
        return bridges.Exists(bridge => bridge.Translate(message, wParam, lParam));
    }

    // The left button is pressed on this window through X, as a user would.
    static void Mouse(string action, MouseButtons wanted)
    {
        Process.Start("xdotool", "mousemove --window " + editor.Handle + " 10 10 " + action + " 1").WaitForExit();
        for (int i = 0; i < 300 && Control.MouseButtons != wanted; i++)
        {
            Thread.Sleep(10);
            Application.DoEvents();
        }
        Console.WriteLine("buttons: " + Control.MouseButtons);
    }

    static void Print(bool value)
    {
        Console.WriteLine(value ? "ok" : "no");
    }

    static void Show()
    {
        for (int i = 0; i < editor.Documents.Count; i++)
        {
            Document doc = editor.Documents[i];
            Console.WriteLine("document {0}{1} {2}{3}", i, doc == editor.Doc ? " (active)" : "", doc.Path, doc.Modified ? " (modified)" : "");
            foreach (string text in doc.Lines)
            {
                Console.WriteLine("  |" + text);
            }
        }
        Document d = editor.Doc;
        Console.WriteLine("caret {0},{1} selection {2},{3}-{4},{5} {6}", d.Caret.X, d.Caret.Y, d.SelStart.X, d.SelStart.Y,
            d.SelEnd.X, d.SelEnd.Y, new[] { "none", "char", "box" }[d.SelType]);
        Console.WriteLine("status: " + editor.Status);
        foreach (Pane pane in editor.Panes.Values)
        {
            Console.WriteLine("pane {0}: {1}", pane.Id, pane.Label.Text);
        }
        foreach (var bar in editor.Bars)
        {
            Console.WriteLine("bar {0}: {1} {2}", bar.Key, bar.Value.Text, bar.Value.Dock);
        }
        editor.MessageBoxes.ForEach(box => Console.WriteLine("message box: " + box));
    }
}
