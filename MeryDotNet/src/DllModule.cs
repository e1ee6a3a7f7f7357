/*
 * Loads the .NET plug-in that belongs to this bridge and keeps it for the rest of the process.
 * DllWrapper builds one DllModule on first access. DllModule loads the plug-in assembly, creates
 * one instance of its class and turns each expected handler method into a delegate. Module1's
 * exports call those delegates, read m_InitFrame and report failures through ErrorMessage.
 */
using System;
using System.IO;
using System.Reflection;

namespace Mery
{
    internal static class DllWrapper
    {
        private static DllModule s_module;

        /// <summary>
        /// Made on first use from the bridge's own file; a plug-in that can't be loaded throws here
        /// every time, and the export's catch shows the error.
        /// </summary>
        internal static DllModule module
        {
            get
            {
                if (null == s_module)
                {
                    s_module = new DllModule(typeof(DllWrapper).Assembly.Location);
                }
                return s_module;
            }
        }
    }

    internal delegate bool QueryStatusHandler(IntPtr hWnd, ref bool pbChecked);

    /// <summary>
    /// PluginProc treats a null text from this handler the same as a missing handler: nothing is
    /// copied and it answers 0.
    /// </summary>
    internal delegate void GetTextHandler(out string text);

    /// <summary>
    /// The .NET plug-in behind this bridge: <c>Plugins\Name.dll</c> loads
    /// <c>Plugins\Name\Name.dll</c> and binds its handlers by name; a handler the plug-in lacks
    /// stays null.
    /// </summary>
    internal class DllModule
    {
        /// <summary>
        /// The match is made on Type.FullName as a string, so a base class with this name counts
        /// whichever loaded assembly it comes from.
        /// </summary>
        private const string InstanceBaseName = "Mery.DotNetLib.DllInstanceBase";

        internal bool m_InitFrame;
        internal readonly Action<IntPtr> OnCommand;
        internal readonly QueryStatusHandler QueryStatus;
        internal readonly Action<IntPtr, int, int, int> OnStatusBarClick;
        internal readonly Action<IntPtr, int, int, int> OnStatusBarContextMenu;
        internal readonly Func<IntPtr, int, int, bool, bool> OnKeyDown;
        internal readonly Func<IntPtr, char, int, bool, bool, bool, bool> OnChar;
        internal readonly Func<IntPtr, string, bool> OnImeChar;
        internal readonly Func<IntPtr, int, int, bool, bool, bool> OnSysKeyDown;
        internal readonly GetTextHandler GetName;
        internal readonly GetTextHandler GetVersion;
        private readonly string m_Name;

        internal DllModule(string bridgePath)
        {
            m_Name = Path.GetFileNameWithoutExtension(bridgePath);
            string path = Path.Combine(Path.GetDirectoryName(bridgePath), m_Name, m_Name + ".dll");
            // GetExportedTypes lists public types only, and Array.Find keeps the first one that
            // IsInstanceType accepts, so with several candidates the choice follows that list's
            // order.
            Type instanceType = Array.Find(Assembly.LoadFrom(path).GetExportedTypes(), IsInstanceType);
            if (null == instanceType)
            {
                throw new TypeLoadException(path + ": no public class derives from " + InstanceBaseName + ".");
            }
            // Activator.CreateInstance needs a public parameterless constructor. An exception
            // thrown in the plug-in's constructor arrives wrapped in TargetInvocationException
            // and, like any failure above, leaves s_module null.
            object instance = Activator.CreateInstance(instanceType);
            // Each binding looks for an instance method of exactly this name whose signature fits
            // the delegate type. With throwOnBindFailure false, a missing or mismatched method
            // gives null instead of an exception, and the readonly field keeps that null.
            OnCommand = Bind<Action<IntPtr>>(instance, "OnCommand");
            QueryStatus = Bind<QueryStatusHandler>(instance, "QueryStatus");
            OnStatusBarClick = Bind<Action<IntPtr, int, int, int>>(instance, "OnStatusBarClick");
            OnStatusBarContextMenu = Bind<Action<IntPtr, int, int, int>>(instance, "OnStatusBarContextMenu");
            OnKeyDown = Bind<Func<IntPtr, int, int, bool, bool>>(instance, "OnKeyDown");
            OnChar = Bind<Func<IntPtr, char, int, bool, bool, bool, bool>>(instance, "OnChar");
            OnImeChar = Bind<Func<IntPtr, string, bool>>(instance, "OnImeChar");
            OnSysKeyDown = Bind<Func<IntPtr, int, int, bool, bool, bool>>(instance, "OnSysKeyDown");
            GetName = Bind<GetTextHandler>(instance, "GetName");
            GetVersion = Bind<GetTextHandler>(instance, "GetVersion");
        }

        /// <summary>
        /// The walk starts at the direct base, so DllInstanceBase itself never qualifies. For A : B
        /// with B : DllInstanceBase, A matches on the second step. Abstract classes are refused
        /// because Activator cannot create them.
        /// </summary>
        private static bool IsInstanceType(Type type)
        {
            for (Type baseType = type.BaseType; null != baseType; baseType = baseType.BaseType)
            {
                if (baseType.FullName == InstanceBaseName)
                {
                    return !type.IsAbstract;
                }
            }
            return false;
        }

        private static T Bind<T>(object instance, string name) where T : class
        {
            return Delegate.CreateDelegate(typeof(T), instance, name, false, false) as T;
        }

        internal unsafe void ErrorMessage(HWND__* hWnd, Exception exception)
        {
            Module1.ShowError(hWnd, exception, m_Name);
        }
    }
}
