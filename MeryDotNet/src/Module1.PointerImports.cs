/*
 * Imports the Windows pointer-encoding pair and the C runtime's encoded null, used to keep
 * exit-list pointers in encoded form. A value from EncodePointer is usable only after
 * DecodePointer in the same process, and _encoded_null gives the encoded form to compare against.
 */
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;

internal partial class Module1
{
    [DllImport("KERNEL32.dll", ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* DecodePointer(void* Ptr);

    [DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* _encoded_null();

    [DllImport("KERNEL32.dll", ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* EncodePointer(void* Ptr);
}
