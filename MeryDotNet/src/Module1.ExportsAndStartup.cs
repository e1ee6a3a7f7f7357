/*
 * Bridges the host's plugin entry points to the managed module object and runs load and unload
 * bookkeeping for the C++ module. OnCommand, QueryStatus and AdvancedMessageProcess each fetch
 * DllWrapper.module and call a delegate only when it is set. Any exception goes to that module's
 * ErrorMessage or, if the module could not be fetched, to the class-level one. Load goes through
 * InitializeLanguageSupport, which counts the domain, initializes it and, on failure, rolls back
 * and throws with the message last stored in the StringRoot handle. DomainUnload undoes the same
 * DomainCount once per domain, and a reference-counted global object gates allocation of the
 * encoded exit lists.
 */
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

using CrtImplementationDetails;
using Mery;

internal partial class Module1
{
    /// <summary>
    /// [FixedAddressValueType] keeps each of these statics at one address so native code can hold
    /// pointers to it. This flag is set to 1 by the first DomainUnload through
    /// Interlocked.Exchange, so teardown runs at most once until ResetUninitialized clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int Uninitialized;

    [FixedAddressValueType]
    internal static Progress.State aj;

    [FixedAddressValueType]
    internal static bool al;

    [FixedAddressValueType]
    internal static Progress.State ao;

    /// <summary>
    /// DomainUnload tears down only while this is nonzero, and ResetInitialized sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int Initialized;

    [FixedAddressValueType]
    internal static Progress.State au;

    [FixedAddressValueType]
    internal static Progress.State ax;

    /// <summary>
    /// Capacity of the app-domain exit list in entries, set to 32 by _initatexit_app_domain.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    // The exit lists hold encoded function pointers as void*: Mono's JIT stops on a pointer to a
    // function pointer type.
    [FixedAddressValueType]
    internal static unsafe void** __onexitbegin_app_domain;

    /// <summary>
    /// End of the used part of the exit list: it starts equal to __onexitbegin_app_domain (an empty
    /// list) and so holds an encoded pointer too.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void** __onexitend_app_domain;

    /// <summary>
    /// Native form of the global object's GCHandle; null means no handle, and GetGlobalObjectHandle
    /// rebuilds the handle from it with GCHandle.FromIntPtr.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* GlobalObjectHandle;

    /// <summary>
    /// Number of outstanding AddGlobalObjectRef calls, restarted at 0 whenever a new global object
    /// is created.
    /// </summary>
    [FixedAddressValueType]
    internal static int GlobalObjectRefCount;

    /// <summary>
    /// Does nothing when no OnCommand delegate is set. If DllWrapper.module is null, the member
    /// access throws, Module stays null, and the class-level ErrorMessage reports the failure.
    /// </summary>
    internal static unsafe void OnCommand(
        HWND__* hWnd
    )
    {
        DllModule Module = null;
        try
        {
            Module = DllWrapper.module;
            if (null != Module.OnCommand)
            {
                IntPtr handle = (IntPtr)hWnd;
                Module.OnCommand(handle);
            }
        }
        catch (System.Exception Ex)
        {
            if (null != Module)
            {
                Module.ErrorMessage(hWnd, Ex);
                // Returning here keeps the class-level ErrorMessage from reporting the same
                // exception a second time.
                return;
            }
            ErrorMessage(hWnd, Ex);
        }
    }

    /// <summary>
    /// Returns 1 for enabled and 0 for disabled, writing the checked state through pbChecked. A
    /// module with a QueryStatus delegate decides both values; one with only OnCommand is enabled
    /// and unchecked; one with neither is disabled. When an exception is caught, pbChecked is not
    /// written.
    /// </summary>
    internal static unsafe int QueryStatus(
        HWND__* hWnd,
        int* pbChecked
    )
    {
        DllModule Module = null;
        bool enabled = false;
        try
        {
            bool Checked = false;
            Module = DllWrapper.module;
            if (null != Module.QueryStatus)
            {
                IntPtr handle = (IntPtr)hWnd;
                enabled = Module.QueryStatus(handle, ref Checked);
            }
            else if (null != Module.OnCommand)
            {
                enabled = true;
            }
            *pbChecked = Checked ? 1 : 0;
        }
        catch (System.Exception Ex)
        {
            if (null != Module)
            {
                Module.ErrorMessage(hWnd, Ex);
            }
            else
            {
                ErrorMessage(hWnd, Ex);
            }
        }
        // A throwing status handler leaves enabled false, so the command reports disabled.
        return enabled ? 1 : 0;
    }

    /// <summary>
    /// These three return fixed identifiers with no lookup, so a value changes only by editing its
    /// literal.
    /// </summary>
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

    /// <summary>
    /// Acts only once Module.m_InitFrame is true. uMsg 5 goes to OnStatusBarClick, 6 goes to
    /// OnStatusBarContextMenu, and any other value or a missing delegate is ignored. In both
    /// handled cases wParam becomes the part handle and lParam is split into its low and high
    /// 16-bit halves.
    /// </summary>
    internal static unsafe void AdvancedMessageProcess(
        HWND__* hWnd,
        uint uMsg,
        uint wParam,
        int lParam
    )
    {
        DllModule Module = null;
        try
        {
            Module = DllWrapper.module;
            if (Module.m_InitFrame)
            {
                if (uMsg != 5u)
                {
                    if (uMsg == 6u)
                    {
                        if (null != Module.OnStatusBarContextMenu)
                        {
                            IntPtr handle = (IntPtr)hWnd;
                            int menuedPartHandle = (int)wParam;
                            // Example: lParam 0x00C80064 gives X = 100 and Y = 200. Masking after
                            // the arithmetic shift keeps Y between 0 and 65535 even when lParam is
                            // negative.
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
                    // Same split as the context-menu case: lParam 0x00020001 gives mouse button 1
                    // and click count 2.
                    int clickedMouseButton = lParam & 65535;
                    int clickCount = lParam >> 16 & 65535;
                    Module.OnStatusBarClick(handle, clickedPartHandle, clickedMouseButton, clickCount);
                    return;
                }
            }
        }
        catch (System.Exception Ex)
        {
            if (null != Module)
            {
                Module.ErrorMessage(hWnd, Ex);
                return;
            }
            ErrorMessage(hWnd, Ex);
        }
    }

    /// <summary>
    /// The holder's first pointer-sized field stores the character pointer. Init overwrites it
    /// without passing any earlier value to dw, so it is meant for fresh holders.
    /// </summary>
    internal static unsafe std.wide_ptr* WidePtrInit(std.wide_ptr* holder, char* _Ptr)
    {
        *(char**)holder = _Ptr;
        return holder;
    }

    /// <summary>
    /// Passes the stored pointer to dw and leaves the field itself unchanged.
    /// </summary>
    internal static unsafe void WidePtrFree(std.wide_ptr* _Ptr)
    {
        dw(*(void**)_Ptr);
    }

    internal static unsafe char* WidePtrGet(std.wide_ptr* holder)
    {
        return *(char**)holder;
    }

    /// <summary>
    /// Resetting to the pointer already held does nothing, so an installed pointer is never handed
    /// to dw while it stays installed. Otherwise the old pointer goes to dw before the new one is
    /// stored.
    /// </summary>
    internal static unsafe void WidePtrReset(std.wide_ptr* _Left, char* _Right)
    {
        void* pOld = *(void**)_Left;
        if (_Right != pOld)
        {
            dw(pOld);
            *(char**)_Left = _Right;
        }
    }

    /// <summary>
    /// Same layout as WidePtrInit, for byte strings.
    /// </summary>
    internal static unsafe std.narrow_ptr* NarrowPtrInit(std.narrow_ptr* holder, sbyte* _Ptr)
    {
        *(sbyte**)holder = _Ptr;
        return holder;
    }

    internal static unsafe void NarrowPtrFree(std.narrow_ptr* _Ptr)
    {
        dw(*(void**)_Ptr);
    }

    /// <summary>
    /// uint.MaxValue means no reason is recorded. Returns false only while a DllMain reason of 1 or
    /// 0 (process attach or detach) is recorded and no vcclrit reason is set; for example, reason 2
    /// (thread attach) returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NotInProcessAttachOrDetach()
    {
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    /// <summary>
    /// Keeps both the primary load failure and the one raised while rolling back, so neither
    /// exception is lost.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reads the native GUID layout: a 4-byte field, 2-byte fields at offsets 4 and 6, then single
    /// bytes from offset 8 to 15. The multi-byte fields are read in host byte order.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe System.Guid ToGuid(_GUID* guid)
    {
        byte* bytes = (byte*)guid;
        return new System.Guid(*(uint*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), *(bytes + 8), *(bytes + 9), *(bytes + 10), *(bytes + 11), *(bytes + 12), *(bytes + 13), *(bytes + 14), *(bytes + 15));
    }

    /// <summary>
    /// Always returns 0 and reads nothing through cookie.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int DoNothing(void* cookie)
    {
        System.GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when per-process initializers exist and have not run, or when native initializers
    /// exist, have not run and native startup is still uninitialized; either pending case is
    /// enough.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsDefaultDomainInitialization()
    {
        return (HasPerProcessInitializers() && !PerProcessInitialized) || (HasNativeInitializers() && !NativeInitialized && __native_startup_state == __enative_startup_state.uninitialized);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDefaultDomainInitialized()
    {
        return DefaultDomainInitialized;
    }

    internal static void ResetInitialized()
    {
        Initialized = 0;
    }

    internal static void ResetUninitialized()
    {
        Uninitialized = 0;
    }

    /// <summary>
    /// cl clears al, while cm, cn, co and cp set au, ao, ax and aj respectively back to NotStarted.
    /// </summary>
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

    /// <summary>
    /// The message is stored before startup, so anyone reading this StringRoot after a failed
    /// startup gets the default-domain text.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void InitializeDefaultDomain(LanguageSupport* _ls)
    {
        SetStringRoot((StringRoot*)_ls, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        RunDefaultDomainStartup();
    }

    /// <summary>
    /// DomainUnload is the registered handler, so every unload event passes through its run-once
    /// check.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void RegisterForUnload(LanguageSupport* _ls)
    {
        SetStringRoot((StringRoot*)_ls, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(DomainUnload));
    }

    [SecurityCritical]
    internal static void UninitializeAppDomain()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callbacks and clears the per-process and native flags. _cexit runs only when
    /// StartedRuntime is set, and native startup then returns to uninitialized, so
    /// NeedsDefaultDomainInitialization can report work pending again. Always returns 0.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int UninitializeDefaultDomain(void* cookie)
    {
        _exit_callback();
        PerProcessInitialized = false;
        if (StartedRuntime)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.uninitialized;
            StartedRuntime = false;
        }
        NativeInitialized = false;
        return 0;
    }

    /// <summary>
    /// Only the first call after initialization does anything, because Interlocked.Exchange returns
    /// the old value and later calls see 1. The call whose decrement brings DomainCount to 0 also
    /// shuts down the default domain; with two counted domains, the first unload leaves 1 and only
    /// the second reaches 0.
    /// </summary>
    [SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod]
    internal static void DomainUnload(object source, System.EventArgs arguments)
    {
        if (0 != Initialized && 0 == Interlocked.Exchange(ref Uninitialized, 1))
        {
            bool IsDefaultDomain = 0 == Interlocked.Decrement(ref DomainCount);
            UninitializeAppDomain();
            if (IsDefaultDomain)
            {
                ShutDownDefaultDomain();
            }
        }
    }

    /// <summary>
    /// Undoes the DomainCount increment made by InitializeLanguageSupport, using the same steps as
    /// DomainUnload. Any failure here, including a non-Exception throw caught by the bare catch,
    /// becomes a nested load exception that keeps innerException.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void RollBackInitialization(LanguageSupport* _pLangSupport, System.Exception innerException)
    {
        try
        {
            bool IsDefaultDomain = 0 == Interlocked.Decrement(ref DomainCount);
            UninitializeAppDomain();
            if (IsDefaultDomain)
            {
                ShutDownDefaultDomain();
            }
        }
        catch (System.Exception ex)
        {
            ThrowNestedModuleLoadException(innerException, ex);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Initializes only the StringRoot at the start of the structure. DestructLanguageSupport
    /// releases it, so each must be called once.
    /// </summary>
    [SecurityCritical]
    internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* _pLangSupport)
    {
        ConstructStringRoot((StringRoot*)_pLangSupport);
        return _pLangSupport;
    }

    [SecurityCritical]
    internal static unsafe void DestructLanguageSupport(LanguageSupport* _pLangSupport)
    {
        DestructStringRoot((StringRoot*)_pLangSupport);
    }

    /// <summary>
    /// Any failure becomes a ModuleLoadException carrying the text most recently stored in the
    /// StringRoot plus the caught exception. The bare catch covers throws that are not
    /// System.Exception and passes null as the inner exception.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void InitializeLanguageSupport(LanguageSupport* _pLangSupport)
    {
        bool domainCounted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // The message is set before each phase so GetStringRoot reports which phase failed.
            SetStringRoot((StringRoot*)_pLangSupport, "The C++ module failed to load.\n");
            // The increment sits in a finally block inside a constrained region, so a thread abort
            // cannot separate it from the flag assignment. domainCounted is therefore true exactly
            // when DomainCount was incremented.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref DomainCount);
                domainCounted = true;
            }
            InitializeAppDomain(_pLangSupport);
        }
        catch (System.Exception ex)
        {
            // Rollback runs only if the count was taken, so a failure before the increment leaves
            // DomainCount untouched.
            if (domainCounted)
            {
                RollBackInitialization(_pLangSupport, ex);
            }
            ThrowModuleLoadException(GetStringRoot((StringRoot*)_pLangSupport), ex);
        }
        catch
        {
            if (domainCounted)
            {
                RollBackInitialization(_pLangSupport, null);
            }
            ThrowModuleLoadException(GetStringRoot((StringRoot*)_pLangSupport), null);
        }
    }

    [DebuggerStepThrough, SecuritySafeCritical]
    internal static unsafe StringRoot* ConstructStringRoot(StringRoot* _m)
    {
        // The handle starts with a null target and is stored in the first pointer-sized field; it
        // must be freed by DestructStringRoot once.
        *(void**)_m = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToPointer();
        return _m;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void DestructStringRoot(StringRoot* _m)
    {
        // Afterwards the field is null, so SetStringRoot and GetStringRoot, which rebuild the
        // handle from this field, must not run until ConstructStringRoot runs again.
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(void**)_m));
        handle.Free();
        *(void**)_m = null;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe StringRoot* SetStringRoot(StringRoot* _m, string str)
    {
        // Changes only the target; the handle must have been created by ConstructStringRoot.
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(void**)_m));
        handle.Target = str;
        return _m;
    }

    [SecuritySafeCritical]
    internal static unsafe string GetStringRoot(StringRoot* _m)
    {
        // Returns null until SetStringRoot has stored a string, because the handle starts with a
        // null target.
        return (string)GCHandle.FromIntPtr(new System.IntPtr(*(void**)_m)).Target;
    }

    /// <summary>
    /// Returns the handle boxed as a ValueType, or null when GlobalObjectHandle is null.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe System.ValueType GetGlobalObjectHandle()
    {
        if (null != GlobalObjectHandle)
        {
            return GCHandle.FromIntPtr(new System.IntPtr(GlobalObjectHandle));
        }
        return null;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void InitGlobalObject(object value)
    {
        // Clearing the pointer first means StoreGlobalObject starts with no stored handle.
        GlobalObjectHandle = null;
        StoreGlobalObject(value);
    }

    [SecuritySafeCritical, DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasGlobalObject()
    {
        return null != GetGlobalObject();
    }

    /// <summary>
    /// The first reference creates an object and restarts the count, so the count is 1 after that
    /// call; each later call while the object exists adds one.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static void AddGlobalObjectRef()
    {
        if (!HasGlobalObject())
        {
            InitGlobalObject(new object());
            GlobalObjectRefCount = 0;
        }
        GlobalObjectRefCount++;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static void ReleaseGlobalObjectRef()
    {
        // Calls to ReleaseGlobalObjectRef must balance AddGlobalObjectRef; FreeGlobalObject runs
        // only when the count returns to zero.
        GlobalObjectRefCount--;
        if (GlobalObjectRefCount == 0)
        {
            FreeGlobalObject();
        }
    }

    [SecurityCritical, DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AllocGlobalObject()
    {
        // Reports whether a global object exists after taking a reference; both exit-list setups
        // use this to decide whether to allocate.
        AddGlobalObjectRef();
        return HasGlobalObject();
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static void DeallocGlobalObject()
    {
        ReleaseGlobalObjectRef();
    }

    /// <summary>
    /// Allocates a 128-byte unmanaged block and records it as holding 32 entries. The begin pointer
    /// is stored encoded, so it must go through DecodePointer before it is dereferenced, and end
    /// starts equal to begin, marking an empty list. Returns 1 only when a global object exists.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (AllocGlobalObject())
        {
            IntPtr unmanagedPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            __onexitbegin_m = (void**)EncodePointer(unmanagedPointer.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size_m = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same setup as _initatexit_m for the app-domain list, except that the result is 1 on both
    /// paths.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        int result;
        if (AllocGlobalObject())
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

    /// <summary>
    /// Names the module that contains ThisModule; ResolveMethodToken resolves tokens against it.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The argument carries a metadata method token, not a callable address. Its low 32 bits are
    /// resolved in this module to a method handle, and that method's entry point is returned as the
    /// function pointer.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodToken(delegate*<void*> methodToken)
    {
        RuntimeMethodHandle methodHandle = GetThisModuleHandle().ResolveMethodHandle((int)(void*)methodToken);
        IntPtr unmanagedMethodPtr = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)unmanagedMethodPtr.ToPointer();
    }
}
