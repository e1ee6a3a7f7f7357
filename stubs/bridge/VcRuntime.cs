// Stand-in for the Visual C++ runtime parts a mixed C++/CLI module links in, written from the
// callers in Module1.ExportsAndStartup.cs: the module start-up state, exit lists and unload
// registration. Compiled into the bridge (MeryDotNet).
using System;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
    internal static class Progress
    {
        internal enum State { NotStarted, Started, Succeeded }
    }

    // The first field of both is the GCHandle pointer the StringRoot methods use; the
    // LanguageSupport methods cast one to the other.
    internal unsafe struct StringRoot { internal void* handle; }

    internal unsafe struct LanguageSupport { internal StringRoot _m; }

    internal class ModuleLoadException : Exception
    {
        internal ModuleLoadException(string message) : base(message) { }

        internal ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        internal Exception NestedException { get; }

        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }
    }

    internal class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        /// <summary>
        /// Each handler is added to both DomainUnload and ProcessExit and is never removed. Nothing
        /// here orders the handlers, whereas the Visual C++ runtime's class keeps its own list and
        /// calls them in reverse order.
        /// </summary>
        internal void AddHandler(EventHandler handler)
        {
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }

    internal class ThisModule { }
}

internal enum __enative_startup_state { uninitialized, initializing, initialized }

internal partial class Module1
{
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static bool PerProcessInitialized, DefaultDomainInitialized, NativeInitialized, StartedRuntime;
    internal static int DomainCount;
    internal static uint __exit_list_size_m;
    internal static unsafe void** __onexitbegin_m;
    internal static unsafe void** __onexitend_m;
    internal static __enative_startup_state __native_startup_state;

    // A module compiled from C# has no native per-process or per-module initialisers.
    internal static bool HasPerProcessInitializers() => false;

    internal static bool HasNativeInitializers() => false;

    internal static void RunDefaultDomainStartup()
    {
        PerProcessInitialized = HasPerProcessInitializers();
        if (HasNativeInitializers() && __native_startup_state == __enative_startup_state.uninitialized)
        {
            __native_startup_state = __enative_startup_state.initializing;
            _initatexit_m();
            __native_startup_state = __enative_startup_state.initialized;
            NativeInitialized = true;
        }
        DefaultDomainInitialized = true;
    }

    internal static unsafe void InitializeAppDomain(CrtImplementationDetails.LanguageSupport* _ls)
    {
        if (NeedsDefaultDomainInitialization())
        {
            InitializeDefaultDomain(_ls);
        }
        SetStringRoot((CrtImplementationDetails.StringRoot*)_ls, "The C++ module failed to load during appdomain initialization.\n");
        _initatexit_app_domain();
        RegisterForUnload(_ls);
        Initialized = 1;
    }

    internal static unsafe void ShutDownDefaultDomain()
    {
        UninitializeDefaultDomain(null);
    }

    internal static unsafe void StoreGlobalObject(object value)
    {
        GlobalObjectHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static unsafe object GetGlobalObject()
    {
        return null == GlobalObjectHandle ? null : GCHandle.FromIntPtr(new IntPtr(GlobalObjectHandle)).Target;
    }

    internal static unsafe void FreeGlobalObject()
    {
        if (null != GlobalObjectHandle)
        {
            GCHandle.FromIntPtr(new IntPtr(GlobalObjectHandle)).Free();
            GlobalObjectHandle = null;
        }
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    internal static unsafe void _exit_callback()
    {
        RunExitList(ref __onexitbegin_m, ref __onexitend_m);
    }

    // Runs the list last-in first-out; each slot and both ends are stored encoded.
    private static unsafe void RunExitList(ref void** begin, ref void** end)
    {
        if (null == begin)
        {
            return;
        }
        void** first = (void**)DecodePointer(begin);
        void** last = (void**)DecodePointer(end);
        while (--last >= first)
        {
            if (*last != _encoded_null())
            {
                ((delegate*<void>)DecodePointer(*last))();
            }
        }
        Marshal.FreeHGlobal(new IntPtr(first));
        begin = end = null;
        DeallocGlobalObject();
    }
}
