using Microsoft.VisualC;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;

using b;
using Mery;

internal partial class Module1
{
    [FixedAddressValueType]
    internal static int ag;

    [FixedAddressValueType]
    internal static Progress.State aj;

    [FixedAddressValueType]
    internal static bool al;

    [FixedAddressValueType]
    internal static Progress.State ao;

    [FixedAddressValueType]
    internal static int aq;

    [FixedAddressValueType]
    internal static Progress.State au;

    [FixedAddressValueType]
    internal static Progress.State ax;

    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    // The exit lists hold encoded function pointers as void*: Mono's JIT stops on a pointer to a
    // function pointer type.
    [FixedAddressValueType]
    internal static unsafe void** __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe void** __onexitend_app_domain;

    [FixedAddressValueType]
    internal static unsafe void* bm;

    [FixedAddressValueType]
    internal static int bn;

    internal static unsafe void OnCommand(
        HWND__* hWnd
    )
    {
        // Kept null until the add-in is fetched, so the handler can tell whether the add-in's own
        // error display is available.
        DllModule Module = null;
        System.Exception Exception = null;
        try
        {
            Module = DllWrapper.module;
            // An add-in without a command handler is skipped silently.
            if (null != Module.OnCommand)
            {
                IntPtr handle = (IntPtr)hWnd;
                Module.OnCommand(handle);
            }
        }
        catch (System.Exception Ex)
        {
            Exception = Ex;
            if (null != Module)
            {
                Module.ErrorMessage(hWnd, Exception);
                return;
            }
            // Reached only when no module was obtained, so the bridge shows the error itself.
            ErrorMessage(hWnd, Exception);
        }
    }

    internal static unsafe int QueryStatus(
        HWND__* hWnd,
        int* pbChecked
    )
    {
        DllModule Module = null;
        bool flag = false;
        System.Exception Exception = null;
        try
        {
            bool Checked = false;
            Module = DllWrapper.module;
            // If the add-in gives no status handler but does handle the command, the command is
            // reported enabled and unchecked.
            if (null != Module.QueryStatus)
            {
                IntPtr handle = (IntPtr)hWnd;
                flag = Module.QueryStatus(handle, ref Checked);
            }
            else if (null != Module.OnCommand)
            {
                flag = true;
            }
            // Not written when an exception is thrown, so the caller's value is left as it was.
            int num = (Checked == false) ? 0 : 1;
            *pbChecked = num;
        }
        catch (System.Exception Ex)
        {
            Exception = Ex;
            if (null != Module)
            {
                Module.ErrorMessage(hWnd, Exception);
            }
            else
            {
                ErrorMessage(hWnd, Exception);
            }
        }
        // A throwing status handler leaves flag false, so the command reports disabled.
        return (flag == false) ? 0 : 1;
    }

    internal static int GetMenuTextID()
    {
        return 40000;
    }

    internal static int GetStatusMessageID()
    {
        return 40001;
    }

    internal static int GetIconID()
    {
        return 100;
    }

    internal static unsafe void AdvancedMessageProcess(
        HWND__* hWnd,
        uint uMsg,
        uint wParam,
        int lParam
    )
    {
        DllModule Module = null;
        System.Exception Exception = null;
        try
        {
            Module = DllWrapper.module;
            // Status bar messages are ignored until the module reports its frame is initialised.
            if (false != Module.m_InitFrame)
            {
                // Message 5 is handled as a click and message 6 as a context menu; any other
                // message is dropped.
                if (uMsg != 5u)
                {
                    if (uMsg == 6u)
                    {
                        if (null != Module.OnStatusBarContextMenu)
                        {
                            IntPtr handle = (IntPtr)hWnd;
                            int menuedPartHandle = (int)wParam;
                            // lParam packs two 16-bit values: 0x00C80064 gives X 100 and Y 200;
                            // the mask removes sign bits left by the arithmetic shift.
                            int menuedScreenX = lParam & 65535;
                            int menuedScreenY = lParam >> 16 & 65535;
                            Module.OnStatusBarContextMenu(handle, menuedPartHandle, menuedScreenX, menuedScreenY);
                        }
                    }
                }
                else if (null != Module.OnStatusBarClick)
                {
                    IntPtr handle = (IntPtr)hWnd;
                    int clickedPartHandle = (int)wParam;
                    // Same packing as the context menu: low word is the button, high word the
                    // click count.
                    int clickedMouseButton = lParam & 65535;
                    int clickCount = lParam >> 16 & 65535;
                    Module.OnStatusBarClick(handle, clickedPartHandle, clickedMouseButton, clickCount);
                    return;
                }
            }
        }
        catch (System.Exception Ex)
        {
            Exception = Ex;
            if (null != Module)
            {
                Module.ErrorMessage(hWnd, Exception);
                return;
            }
            ErrorMessage(hWnd, Exception);
        }
    }

    internal static unsafe std.i* bo(std.i* holder, char* _Ptr)
    {
        *(char**)holder = _Ptr;
        return holder;
    }

    internal static unsafe void bp(std.i* _Ptr)
    {
        dw(*(void**)_Ptr);
    }

    internal static unsafe char* bq(std.i* holder)
    {
        return *(char**)holder;
    }

    /// <summary>
    /// The old pointer goes to dw only when it differs, so storing the same pointer again does not
    /// pass it on while still held.
    /// </summary>
    internal static unsafe void br(std.i* _Left, char* _Right)
    {
        void* pOld = *(void**)_Left;
        if (_Right != pOld)
        {
            dw(pOld);
            *(char**)_Left = _Right;
        }
    }

    internal static unsafe std.j* bs(std.j* holder, sbyte* _Ptr)
    {
        *(sbyte**)holder = _Ptr;
        return holder;
    }

    internal static unsafe void bt(std.j* _Ptr)
    {
        dw(*(void**)_Ptr);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bu()
    {
        // MaxValue marks a reason that was never set, which counts as true here.
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }
        // With a set loader reason, only reasons 0 and 1 give false.
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    internal static void bv(System.Exception innerException, System.Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void bw(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void bw(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    internal static void bx(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [SecuritySafeCritical]
    internal static unsafe System.Guid bz(_GUID* guid)
    {
        byte* bytes = (byte*)guid;
        // Reads the fields in native byte order: 4-byte, two 2-byte, then eight single bytes,
        // matching the in-memory layout.
        return new System.Guid(*(uint*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), *(bytes + 8), *(bytes + 9), *(bytes + 10), *(bytes + 11), *(bytes + 12), *(bytes + 13), *(bytes + 14), *(bytes + 15));
    }

    [SecuritySafeCritical]
    internal static unsafe int cc(void* cookie)
    {
        System.GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool cf()
    {
        // True when either startup path still needs running and has not been done.
        return (cd() && !az) || (ce() && !bb && __native_startup_state == 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool cg()
    {
        return ba;
    }

    internal static void cj()
    {
        aq = 0;
    }

    internal static void ck()
    {
        ag = 0;
    }

    internal static void cl()
    {
        al = false;
    }

    internal static void cm()
    {
        au = Progress.State.NotStarted;
    }

    internal static void cn()
    {
        ao = Progress.State.NotStarted;
    }

    internal static void co()
    {
        ax = Progress.State.NotStarted;
    }

    internal static void cp()
    {
        aj = Progress.State.NotStarted;
    }

    [SecurityCritical]
    internal static unsafe void cr(LanguageSupport* _ls)
    {
        dh((m*)_ls, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        ci();
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void cv(LanguageSupport* _ls)
    {
        dh((m*)_ls, "The C++ module failed to load during registration for the unload events.\n");
        bx(new EventHandler(da));
    }

    [SecurityCritical]
    internal static void cx()
    {
        // The delegate count must already be decremented by the caller before this runs.
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int cy(void* cookie)
    {
        // Order matters: registered exit callbacks run before the runtime is shut down and the
        // state reset.
        _exit_callback();
        az = false;
        // _cexit runs only if this module started the runtime, and the state is reset so a later
        // load starts again.
        if (bf)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.uninitialized;
            bf = false;
        }
        bb = false;
        return 0;
    }

    [SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod]
    internal static void da(object source, System.EventArgs arguments)
    {
        // The exchange lets only the first unload event do the cleanup, even if several arrive.
        if (0 != aq && 0 == Interlocked.Exchange(ref ag, 1))
        {
            // The count reaching zero marks the last domain, which also runs the process-wide
            // cleanup.
            bool IsDefaultDomain = 0 == Interlocked.Decrement(ref bc);
            cx();
            if (IsDefaultDomain)
            {
                cz();
            }
        }
    }

    [DebuggerStepThrough, SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void db(LanguageSupport* _pLangSupport, System.Exception innerException)
    {
        try
        {
            bool IsDefaultDomain = 0 == Interlocked.Decrement(ref bc);
            cx();
            if (IsDefaultDomain)
            {
                cz();
            }
        }
        catch (System.Exception ex)
        {
            // A failure during rollback is reported together with the original failure rather than
            // replacing it.
            bv(innerException, ex);
        }
        catch
        {
            bv(innerException, null);
        }
    }

    [SecurityCritical]
    internal static unsafe LanguageSupport* dc(LanguageSupport* _pLangSupport)
    {
        df((m*)_pLangSupport);
        return _pLangSupport;
    }

    [SecurityCritical]
    internal static unsafe void dd(LanguageSupport* _pLangSupport)
    {
        dg((m*)_pLangSupport);
    }

    [DebuggerStepThrough, SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void de(LanguageSupport* _pLangSupport)
    {
        // Records whether the count was raised, so the rollback decrements it only in that case.
        bool intPtr_am_added_to_cclrit = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // The message is set before each phase so di reports which phase failed.
            dh((m*)_pLangSupport, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref bc);
                intPtr_am_added_to_cclrit = true;
            }
            cw(_pLangSupport);
        }
        catch (System.Exception ex)
        {
            if (intPtr_am_added_to_cclrit)
            {
                db(_pLangSupport, ex);
            }
            bw(di((m*)_pLangSupport), ex);
        }
        catch
        {
            if (intPtr_am_added_to_cclrit)
            {
                db(_pLangSupport, null);
            }
            bw(di((m*)_pLangSupport), null);
        }
    }

    [DebuggerStepThrough, SecuritySafeCritical]
    internal static unsafe m* df(m* _m)
    {
        // The handle starts with a null target and is stored in the first pointer-sized field; it
        // must be freed by dg once.
        System.IntPtr _param0 = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        *(void**)_m = _param0.ToPointer();
        return _m;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void dg(m* _m)
    {
        // The field is cleared after freeing so the stale handle is not reused.
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(void**)_m));
        handle.Free();
        *(void**)_m = null;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe m* dh(m* _m, string str)
    {
        // Changes only the target; the handle must have been created by df.
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(void**)_m));
        handle.Target = str;
        return _m;
    }

    [SecuritySafeCritical]
    internal static unsafe string di(m* _m)
    {
        return (string)GCHandle.FromIntPtr(new System.IntPtr(*(void**)_m)).Target;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe System.ValueType dj()
    {
        // A null stored pointer means no handle was ever set.
        if (null != bm)
        {
            return GCHandle.FromIntPtr(new System.IntPtr(bm));
        }
        return null;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void dk(object value)
    {
        bm = null;
        dl(value);
    }

    [SecuritySafeCritical, DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool dp()
    {
        return null != dm();
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static void dq()
    {
        // On first use a fresh object is stored and the count restarts from zero.
        if (!dp())
        {
            object staticStorageForFTEnumerator = new object();
            dk(staticStorageForFTEnumerator);
            bn = 0;
        }
        bn++;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static void dr()
    {
        // Calls to dr must balance dq; dn runs only when the count returns to zero.
        bn--;
        if (bn == 0)
        {
            dn();
        }
    }

    [SecurityCritical, DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ds()
    {
        dq();
        return dp();
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static void dt()
    {
        dr();
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        bool isCurrentApp = true;
        int result = 0;
        // Only the first caller in this context builds the list; otherwise 0 is returned and the
        // list is untouched.
        if (ds() == isCurrentApp)
        {
            // 128 bytes holds the 32 entries recorded below at 4 bytes each (32 × 4 = 128); begin
            // and end both start at the encoded start.
            IntPtr unmanagedPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            bk = (void**)EncodePointer(unmanagedPointer.ToPointer());
            bl = bk;
            bj = 32u;
            result = 1;
        }
        return result;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        bool isCurrentApp = true;
        int result;
        // Always returns 1, whether or not a new list was built here.
        if (ds() == isCurrentApp)
        {
            IntPtr unmanagedPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (void**)EncodePointer(unmanagedPointer.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
            result = 1;
        }
        else
        {
            result = 1;
        }
        return result;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle du()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe delegate*<void*> dv(delegate*<void*> methodToken)
    {
        // The argument holds a metadata token, not an address; it is resolved against this module
        // to a callable pointer.
        RuntimeMethodHandle methodHandle = du().ResolveMethodHandle((int)(void*)methodToken);
        IntPtr unmanagedMethodPtr = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)unmanagedMethodPtr.ToPointer();
    }
}
