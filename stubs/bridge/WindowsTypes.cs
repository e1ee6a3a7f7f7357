// Stand-in for the Windows SDK and C++ library types the decompiled bridge names; only the
// members its code uses. Compiled into the bridge (MeryDotNet).
using System;

internal struct HWND__ { internal int unused; }

internal struct HINSTANCE__ { internal int unused; }

internal struct HIMC__ { internal int unused; }

internal unsafe struct _WIN32_FIND_DATAW
{
    internal uint dwFileAttributes;
    internal ulong ftCreationTime, ftLastAccessTime, ftLastWriteTime;
    internal uint nFileSizeHigh, nFileSizeLow, dwReserved0, dwReserved1;
    internal fixed char cFileName[260];
    internal fixed char cAlternateFileName[14];
}

internal unsafe struct _EXCEPTION_POINTERS
{
    internal void* ExceptionRecord;
    internal void* ContextRecord;
}

internal unsafe struct _GUID
{
    internal uint Data1;
    internal ushort Data2, Data3;
    internal fixed byte Data4[8];
}

internal struct POINT
{
    internal int x, y;
}

internal unsafe struct tagMSG
{
    internal HWND__* hwnd;
    internal uint message;
    internal UIntPtr wParam;
    internal IntPtr lParam;
    internal uint time;
    internal POINT pt;
}

namespace std
{
    // One pointer each: the WidePtr and NarrowPtr holders store and read.
    internal unsafe struct wide_ptr { internal char* _Myptr; }

    internal unsafe struct narrow_ptr { internal sbyte* _Myptr; }
}
