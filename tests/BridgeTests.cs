/*
 * Drives the bridge in two ways and checks what comes back. Support.RunHost feeds text commands to
 * a separate host process and returns everything it prints. Bridge objects tied to an in-process
 * EditorWindow and the shared recorder plug-in append each handler call to a log. The host runs
 * cover plug-in listing, commands, status, failures and the sample's typing into box selections.
 * The in-process checks follow how status bar clicks and keyboard messages reach the plug-in.
 */
using System;
using System.IO;
using Mery.DotNetLib;
using StandIn;
using Xunit;

namespace Tests
{
    public class BridgeTests
    {
        /// <summary>
        /// Plug-in body whose two handlers both throw; the host is expected to print each message
        /// after the plug-in's name and report the status as disabled.
        /// </summary>
        const string Throwing = @"
            public void OnCommand(IntPtr h) { throw new InvalidOperationException(""no command""); }
            public bool QueryStatus(IntPtr h, ref bool check) { throw new InvalidOperationException(""no status""); }";

        EditorWindow window;

        /// <summary>
        /// Writes the text to a new temp file and returns the host command that opens it, newline
        /// included, so it can be joined with further commands.
        /// </summary>
        static string Open(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return "open " + file + "\n";
        }

        [Fact]
        public void HostListsThePluginAndGoesOnPastAMissingOne()
        {
            string sample = Support.LayOut();
            Assert.Contains("plug-in 0: " + Path.GetFileNameWithoutExtension(sample) + " 列一括挿入 ver 1.0.0 (menu text 40000, status message 40001, icon 100)",
                Support.RunHost(sample, ""));
            // Lays out a bridge with no plug-in folder; the host still runs, prints a line
            // starting with that name and reports status 0 as disabled.
            string missing = Support.LayOut(null, false);
            string output = Support.RunHost(missing, "status 0\n");
            Assert.Contains(Path.GetFileNameWithoutExtension(missing) + ": ", output);
            Assert.EndsWith("disabled\n", output);
        }

        [Fact]
        public void RunsCommandsAndReportsTheirStatus()
        {
            string output = Support.RunHost(Support.LayOut(), "command 0\nstatus 0\nshow\n");
            // Only the output before the show listing is checked: the sample's command runs
            // without a message box and its status reads disabled.
            Assert.EndsWith("disabled\n", output.Substring(0, output.IndexOf("document 0")));
            Assert.DoesNotContain("message box", output);
            output = Support.RunHost(Support.LayOut("public void OnCommand(IntPtr h) { Console.WriteLine(\"ran\"); }"), "command 0\nstatus 0\n");
            Assert.EndsWith("ran\nenabled\n", output);
            string throwing = Support.LayOut(Throwing), name = Path.GetFileNameWithoutExtension(throwing);
            // Each exception's message is printed under the plug-in name, and the failed status
            // query falls back to disabled.
            Assert.EndsWith(name + ": no command\n" + name + ": no status\ndisabled\n", Support.RunHost(throwing, "command 0\nstatus 0\n"));

            Bridge recorder = Support.Recorder(new EditorWindow());
            bool check;
            recorder.Command();
            Assert.True(recorder.Status(out check) && check);
            Assert.Equal("command;", Support.RecorderLog);
        }

        [Fact]
        public void PassesStatusBarClicksOnceTheFrameExists()
        {
            window = new EditorWindow();
            Bridge bridge = Support.Recorder(window);
            window.CurrentPlugin = bridge.Plugin;
            int pane = AdvancedStatusBar.AddPane(window.Handle, 30).PaneID;
            // Until EVENT_CREATE_FRAME reaches the bridge, clicks are not passed on, so the log
            // stays empty.
            window.ClickPane(pane, false, 1, 2);
            Assert.Equal("", Support.RecorderLog);
            bridge.Events(Bridge.EVENT_CREATE_FRAME);
            window.ClickPane(pane, false, 1, 2);
            window.ClickPane(pane, true, 100, 200);
            // Message 7 adds nothing to the log: only the left click, with button and count, and
            // the right-click menu, with x and y, appear.
            bridge.Plugin.AdvancedMessageProcess(7, (uint)pane, 0);
            Assert.Equal("click " + pane + " 1 2;menu " + pane + " 100 200;", Support.RecorderLog);
        }

        [Fact]
        public void TranslatesKeysForThePlugin()
        {
            window = new EditorWindow();
            Bridge bridge = Support.Recorder(window);
            // The low word of lParam is the repeat count and bit 30 the previous key state, logged
            // as 3 True; the result is true because the recorder's OnKeyDown returns true only for
            // key 65.
            Assert.True(bridge.Translate(Bridge.WM_KEYDOWN, 65, 3 | 1 << 30));
            Assert.False(bridge.Translate(Bridge.WM_KEYDOWN, 66, 1));
            // From 2 | 1<<29 | 1<<31 the log expects repeat 2, alt True, previous False and the
            // last flag True.
            Assert.True(bridge.Translate(Bridge.WM_CHAR, 'x', 2 | 1 << 29 | 1 << 31));
            Assert.False(bridge.Translate(Bridge.WM_SYSKEYDOWN, 0x12, 1 | 1 << 29));
            window.ImeResult = "日本";
            // Without GCS_RESULTSTR in lParam the composition is not passed on and nothing is
            // logged; with it, window.ImeResult reaches OnImeChar.
            Assert.False(bridge.Translate(Bridge.WM_IME_COMPOSITION, 0, 0));
            Assert.True(bridge.Translate(Bridge.WM_IME_COMPOSITION, 0, (int)Bridge.GCS_RESULTSTR));
            Assert.Equal("key 65 3 True;key 66 1 False;char x 2 True False True;syskey 18 True;ime 日本;", Support.RecorderLog);
        }

        [Fact]
        public void SampleTypesIntoEveryLineOfABox()
        {
            string output = Support.RunHost(Support.LayOut(), Open("abc\ndef\nghi")
                + "select 1 0 1 2 box\ntype x\nime yz\nshow\ntype \\t\nselect 0 0 1 0\ntype q\nshow\n");
            Assert.Contains("  |axyzbc\n  |dxyzef\n  |gxyzhi\ncaret 4,2 selection 4,0-4,2 box\n", output);
            Assert.Contains("  |qxyz\tbc\n  |dxyzef\n", output);
        }

        [Fact]
        public void SampleMakesABoxWithAltAndTheLeftButton()
        {
            string output = Support.RunHost(Support.LayOut(), Open("abc\ndef")
                + "select 0 0 2 1\nsyskey Menu\nshow\nmousedown\nsyskey Menu\nmouseup\nshow\n");
            // Menu pressed with no button down keeps the char selection; pressed while the left
            // button is down, it turns the same range into a box.
            Assert.Contains("selection 0,0-2,1 char\n", output);
            Assert.Contains("buttons: Left\nno\nbuttons: None\n", output);
            Assert.EndsWith("selection 0,0-2,1 box\nstatus: \n", output);
        }
    }
}
