using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Mery.DotNetLib;
using StandIn;
using Xunit;

namespace Tests
{
    public unsafe class BridgeTests
    {
        const string Recorder = @"
            public void OnCommand(IntPtr h) { Log += ""command;""; }
            public bool QueryStatus(IntPtr h, ref bool check) { check = true; return true; }
            public void OnStatusBarClick(IntPtr h, int pane, int button, int count) { Log += ""click "" + pane + "" "" + button + "" "" + count + "";""; }
            public void OnStatusBarContextMenu(IntPtr h, int pane, int x, int y) { Log += ""menu "" + pane + "" "" + x + "" "" + y + "";""; }
            public bool OnKeyDown(IntPtr h, int key, int repeat, bool previous) { Log += ""key "" + key + "" "" + repeat + "" "" + previous + "";""; return key == 65; }
            public bool OnChar(IntPtr h, char ch, int repeat, bool alt, bool previous, bool convert) { Log += ""char "" + ch + "" "" + repeat + "" "" + alt + "" "" + previous + "" "" + convert + "";""; return true; }
            public bool OnSysKeyDown(IntPtr h, int key, int repeat, bool alt, bool previous) { Log += ""syskey "" + key + "" "" + alt + "";""; return false; }
            public bool OnImeChar(IntPtr h, string text) { Log += ""ime "" + text + "";""; return true; }
            public void GetName(out string name) { name = ""Recorder""; }";
        const string Throwing = @"
            public void OnCommand(IntPtr h) { throw new InvalidOperationException(""no command""); }
            public bool QueryStatus(IntPtr h, ref bool check) { throw new InvalidOperationException(""no status""); }";

        EditorWindow window;

        // The plug-in's own record of the calls it got.
        static string Log(string bridge)
        {
            string name = Path.GetFileNameWithoutExtension(bridge);
            string plugin = Path.Combine(Path.GetDirectoryName(bridge), name, name + ".dll");
            return (string)Assembly.LoadFrom(plugin).GetType("P").GetField("Log").GetValue(null);
        }

        [Fact]
        public void SampleWithoutHandlersReportsCommandDisabled()
        {
            Support.NewEditor(out window);
            bool check;
            Assert.False(new Bridge(window, Support.LayOut()).Status(out check));
            Assert.False(check);
        }
    }
}
