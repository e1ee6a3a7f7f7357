/*
 * Builds the fixtures the tests share: editor windows, temporary editor folders holding the bridge
 * and a plug-in, a recorder plug-in that logs its calls, and a host runner under Mono. LayOut
 * comes first and returns the bridge path. RunHost and Recorder take that path, and Plugin loads
 * the plug-in assembly beside it. The counter, the cached recorder path and its static Log are
 * shared across tests, which the assembly attribute keeps from running in parallel.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Mery.DotNetLib;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Support
    {
        /// <summary>
        /// Folder of the test binaries, ending in one / so file names can be appended.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        /// <summary>
        /// Numbers plug-in names Plugin1, Plugin2 and so on across the run.
        /// </summary>
        static int count;

        public static Editor NewEditor(out EditorWindow window, string text = "")
        {
            window = new EditorWindow();
            // The text goes on the window's document before an Editor is made over its handle.
            window.Doc.Text = text;
            return new Editor(window.Handle);
        }

        static string recorder;

        // Mono loads one copy of the bridge a process, so the tests in this process share one
        // bridge, to a plug-in whose handlers record their calls in P.Log.
        public static Bridge Recorder(EditorWindow window)
        {
            // The recorder is laid out once and reused; each call only clears its Log.
            recorder = recorder ?? LayOut(RecorderSource);
            Bridge bridge = new Bridge(window, recorder);
            Plugin(recorder).GetField("Log").SetValue(null, "");
            return bridge;
        }

        public static string RecorderLog
        {
            get { return (string)Plugin(recorder).GetField("Log").GetValue(null); }
        }

        /// <summary>
        /// Handler bodies compiled into class P by LayOut: OnKeyDown accepts only key 65,
        /// QueryStatus always enables and checks, and OnSysKeyDown never handles the key.
        /// </summary>
        const string RecorderSource = @"
            public void OnCommand(IntPtr h) { Log += ""command;""; }
            public bool QueryStatus(IntPtr h, ref bool check) { check = true; return true; }
            public void OnStatusBarClick(IntPtr h, int pane, int button, int count) { Log += ""click "" + pane + "" "" + button + "" "" + count + "";""; }
            public void OnStatusBarContextMenu(IntPtr h, int pane, int x, int y) { Log += ""menu "" + pane + "" "" + x + "" "" + y + "";""; }
            public bool OnKeyDown(IntPtr h, int key, int repeat, bool previous) { Log += ""key "" + key + "" "" + repeat + "" "" + previous + "";""; return key == 65; }
            public bool OnChar(IntPtr h, char ch, int repeat, bool alt, bool previous, bool convert) { Log += ""char "" + ch + "" "" + repeat + "" "" + alt + "" "" + previous + "" "" + convert + "";""; return true; }
            public bool OnSysKeyDown(IntPtr h, int key, int repeat, bool alt, bool previous) { Log += ""syskey "" + key + "" "" + alt + "";""; return false; }
            public bool OnImeChar(IntPtr h, string text) { Log += ""ime "" + text + "";""; return true; }";

        static Type Plugin(string bridge)
        {
            string name = Path.GetFileNameWithoutExtension(bridge);
            // The plug-in sits at Plugins/<Name>/<Name>.dll beside the bridge, and its class is P.
            return Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(bridge), name, name + ".dll")).GetType("P");
        }

        // Runs the host in the editor folder of this bridge with these commands; gives its output.
        public static string RunHost(string bridge, string commands)
        {
            string root = Path.GetDirectoryName(Path.GetDirectoryName(bridge));
            foreach (string file in new[] { "Host.exe", "StandIn.dll", "MeryDotNetLib.dll" })
            {
                // File.Copy does not overwrite, so each laid-out folder can be run only once.
                File.Copy(Bin + file, Path.Combine(root, file));
            }
            Process.Start("ln", "-s " + Bin + "libUser32.so " + root).WaitForExit();
            var start = new ProcessStartInfo("mono", Path.Combine(root, "Host.exe"))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            // Makes Mono resolve Windows-style paths, with backslashes and differing case.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process host = Process.Start(start))
            {
                host.StandardInput.Write(commands);
                // Closing input tells the host no more commands follow.
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                // Waits up to 60 seconds for the host to exit.
                Assert.True(host.WaitForExit(60000));
                return output;
            }
        }

        // An editor folder: Plugins/<Name>.dll is the bridge, Plugins/<Name>/<Name>.dll the plug-in,
        // the sample unless a source is given; returns the bridge's path.
        public static string LayOut(string source = null, bool withPlugin = true)
        {
            string name = "Plugin" + ++count;
            // A new GUID folder on each call keeps layouts apart.
            string plugins = Path.Combine(Path.GetTempPath(), "mery-tests-" + Guid.NewGuid().ToString("N"), "Plugins");
            string folder = Path.Combine(plugins, name), bridge = Path.Combine(plugins, name + ".dll");
            // Without a plug-in only Plugins is created, so the bridge finds no plug-in folder.
            Directory.CreateDirectory(withPlugin ? folder : plugins);
            File.Copy(Bin + "bridge/MeryDotNet.dll", bridge);
            File.Copy(Bin + "bridge/bridge.dll.config", Path.Combine(plugins, name + ".dll.config"));
            // Symlinks the native libraries into Plugins beside the bridge.
            Process.Start("ln", "-s " + Bin + "libUSER32.so " + Bin + "libIMM32.so " + plugins).WaitForExit();
            string plugin = Path.Combine(folder, name + ".dll");
            if (!withPlugin)
            {
                return bridge;
            }
            File.Copy(Bin + "MeryDotNetLib.dll", Path.Combine(folder, "MeryDotNetLib.dll"));
            if (source == null)
            {
                // With no source given, the sample plug-in is copied.
                File.Copy(Bin + "MeryDotNetDll.dll", plugin);
            }
            else
            {
                var options = new CompilerParameters(new[] { "System.dll", Bin + "MeryDotNetLib.dll" }, plugin);
                // Wraps the source in a public class P deriving from DllInstanceBase with a static
                // Log field, compiled against System and MeryDotNetLib.
                var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options,
                    "using System; using Mery.DotNetLib; public class P : DllInstanceBase { public static string Log = \"\"; " + source + " }");
                Assert.Empty(result.Errors);
            }
            return bridge;
        }
    }
}
