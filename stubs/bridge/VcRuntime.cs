// Stand-in for the Visual C++ runtime parts a mixed C++/CLI module links in, written from the
// callers in Module1.ExportsAndStartup.cs: the module start-up state, exit lists and unload
// registration. Compiled into the bridge (MeryDotNet).
using System;
using System.Runtime.InteropServices;

namespace b
{
    internal static class Progress
    {
        internal enum State { NotStarted, Started, Succeeded }
    }

    // The first field of both is the GCHandle pointer df..di use; dc..de cast one to the other.
    internal unsafe struct m { internal void* handle; }

    internal unsafe struct LanguageSupport { internal m _m; }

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
    internal static bool az, ba, bb, bf;
    internal static int bc;
    internal static uint bj;
    internal static unsafe void** bk;
    internal static unsafe void** bl;
    internal static __enative_startup_state __native_startup_state;

    // A module compiled from C# has no native per-process or per-module initialisers.
    internal static bool cd() => false;

    internal static bool ce() => false;

    internal static void ci()
    {
        az = cd();
        if (ce() && __native_startup_state == __enative_startup_state.uninitialized)
        {
            __native_startup_state = __enative_startup_state.initializing;
            _initatexit_m();
            __native_startup_state = __enative_startup_state.initialized;
            bb = true;
        }
        ba = true;
    }

    internal static unsafe void cw(b.LanguageSupport* _ls)
    {
        if (cf())
        {
            cr(_ls);
        }
        dh((b.m*)_ls, "The C++ module failed to load during appdomain initialization.\n");
        _initatexit_app_domain();
        cv(_ls);
        aq = 1;
    }

    internal static unsafe void cz()
    {
        cy(null);
    }

    internal static unsafe void dl(object value)
    {
        bm = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static unsafe object dm()
    {
        return null == bm ? null : GCHandle.FromIntPtr(new IntPtr(bm)).Target;
    }

    internal static unsafe void dn()
    {
        if (null != bm)
        {
            GCHandle.FromIntPtr(new IntPtr(bm)).Free();
            bm = null;
        }
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    internal static unsafe void _exit_callback()
    {
        RunExitList(ref bk, ref bl);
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
        dt();
    }
}
