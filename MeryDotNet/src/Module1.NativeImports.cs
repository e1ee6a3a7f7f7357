/*
 * Declares the native functions this partial class calls: Win32 imports from IMM32, KERNEL32,
 * SHLWAPI and USER32, C runtime imports from MSVCR100, and four functions marked Unmanaged with no
 * library named. The DllImports use exact entry-point names, StdCall for the system DLLs and Cdecl
 * for the C runtime, and every one sets SetLastError so Marshal.GetLastWin32Error can read
 * failures back.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// With no DllImport, MethodImplOptions.Unmanaged with PreserveSig binds these to native code
    /// in the same image, called with the signature exactly as written.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* GetCurrentModule();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ReleaseFileBlock(char* p0);

    /// <summary>
    /// Each context obtained from ImmGetContext must be returned here with the same window handle
    /// once the caller is done with it.
    /// </summary>
    [DllImport("IMM32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ImmReleaseContext(HWND__* hWnd, HIMC__* hIMC);

    /// <summary>
    /// With dwBufLen 0 it returns the size needed in bytes, not characters, so halve it for a char
    /// count; a negative result is an IMM error code.
    /// </summary>
    [DllImport("IMM32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ImmGetCompositionStringW(HIMC__* hIMC, uint dwIndex, void* lpBuf, uint dwBufLen);

    [DllImport("IMM32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HIMC__* ImmGetContext(HWND__* hWnd);

    /// <summary>
    /// The count includes the terminating null, so at most iMaxLength - 1 characters are copied
    /// and the result is always terminated.
    /// </summary>
    [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* lstrcpynW(char* lpString1, char* lpString2, int iMaxLength);

    /// <summary>
    /// Returns 0 when the search ends or fails; GetLastWin32Error tells ERROR_NO_MORE_FILES apart
    /// from a real error.
    /// </summary>
    [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FindNextFileW(void* hFindFile, _WIN32_FIND_DATAW* lpFindFileData);

    /// <summary>
    /// Closes a search handle from FindFirstFileW; these handles go here, not to CloseHandle.
    /// </summary>
    [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FindClose(void* hFindFile);

    /// <summary>
    /// Returns a negative, zero or positive value like wcscmp, comparing without regard to case.
    /// </summary>
    [DllImport("MSVCR100.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wcsicmp(char* string1, char* string2);

    /// <summary>
    /// Failure is signalled by INVALID_HANDLE_VALUE (all bits set), not null, so test for that
    /// value before using the handle.
    /// </summary>
    [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* FindFirstFileW(char* lpFileName, _WIN32_FIND_DATAW* lpFindFileData);

    /// <summary>
    /// Edits the buffer in place, cutting the last path element and its backslash; returns nonzero
    /// only if something was removed.
    /// </summary>
    [DllImport("SHLWAPI.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PathRemoveFileSpecW(char* pszPath);

    /// <summary>
    /// Returns the id of the button the user pressed, or 0 if the box could not be shown.
    /// </summary>
    [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MessageBoxW(HWND__* hWnd, char* lpText, char* lpCaption, uint uType);

    /// <summary>
    /// Nonzero when the path exists, whether it names a file or a directory.
    /// </summary>
    [DllImport("SHLWAPI.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PathFileExistsW(char* pszPath);

    /// <summary>
    /// destSize counts characters including the terminating null; returns 0 on success and an errno
    /// value otherwise, as does wcscat_s.
    /// </summary>
    [DllImport("MSVCR100.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscpy_s(char* dest, uint destSize, char* src);

    [DllImport("MSVCR100.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscat_s(char* dest, uint destSize, char* src);

    /// <summary>
    /// Each size counts characters including the terminator, and a null component pointer must be
    /// paired with size 0.
    /// </summary>
    [DllImport("MSVCR100.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wsplitpath_s(char* path, char* drive, uint driveSize, char* dir, uint dirSize, char* fname, uint nameSize, char* ext, uint extSize);

    /// <summary>
    /// Returns the number of characters copied, without the null; a return equal to nSize means the
    /// path was truncated. A null hModule names the executable of the process.
    /// </summary>
    [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetModuleFileNameW(HINSTANCE__* hModule, char* lpFilename, uint nSize);

    [DllImport("MSVCR100.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void dw(void* block);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// Reports a C runtime error by number and ends the process, so control does not come back.
    /// </summary>
    [DllImport("MSVCR100.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int rterrnum);

    /// <summary>
    /// Sets up the C runtime's stack-protection cookie.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// The delay is in milliseconds, and 0 gives up the rest of the current time slice.
    /// </summary>
    [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint dwMilliseconds);

    /// <summary>
    /// Runs C runtime termination work such as atexit handlers and stream flushing without ending
    /// the process; UninitializeDefaultDomain calls it only when StartedRuntime is set.
    /// </summary>
    [DllImport("MSVCR100.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("MSVCR100.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);
}
