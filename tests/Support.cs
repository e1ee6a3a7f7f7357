using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using Mery.DotNetLib;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Support
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        static int count;

        public static Editor NewEditor(out EditorWindow window, string text = "")
        {
            window = new EditorWindow();
            Host.editor = window;
            Host.bridges.Clear();
            window.Doc.Text = text;
            return new Editor(window.Handle);
        }

        // An editor folder: Plugins/<Name>.dll is the bridge, Plugins/<Name>/<Name>.dll the plug-in,
        // the sample unless a source is given; returns the bridge's path.
        public static string LayOut(string source = null, bool withPlugin = true)
        {
            string name = "Plugin" + ++count;
            string plugins = Path.Combine(Path.GetTempPath(), "mery-tests-" + Guid.NewGuid().ToString("N"), "Plugins");
            string folder = Path.Combine(plugins, name), bridge = Path.Combine(plugins, name + ".dll");
            Directory.CreateDirectory(withPlugin ? folder : plugins);
            File.Copy(Bin + "bridge/MeryDotNet.dll", bridge);
            File.Copy(Bin + "bridge/bridge.dll.config", Path.Combine(plugins, name + ".dll.config"));
            Process.Start("ln", "-s " + Bin + "libUSER32.so " + Bin + "libIMM32.so " + plugins).WaitForExit();
            string plugin = Path.Combine(folder, name + ".dll");
            if (!withPlugin)
            {
                return bridge;
            }
            File.Copy(Bin + "MeryDotNetLib.dll", Path.Combine(folder, "MeryDotNetLib.dll"));
            if (source == null)
            {
                File.Copy(Bin + "MeryDotNetDll.dll", plugin);
            }
            else
            {
                var options = new CompilerParameters(new[] { "System.dll", Bin + "MeryDotNetLib.dll" }, plugin);
                var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options,
                    "using System; using Mery.DotNetLib; public class P : DllInstanceBase { public static string Log = \"\"; " + source + " }");
                Assert.Empty(result.Errors);
            }
            return bridge;
        }
    }
}
