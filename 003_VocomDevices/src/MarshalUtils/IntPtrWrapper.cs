/*
 * Copies a structure into unmanaged memory sized for it and frees that memory on Dispose, or in
 * the finalizer if Dispose was never called, so the copy can be passed wherever an IntPtr is
 * expected.
 */
using System;
using System.Runtime.InteropServices;

namespace VocomDevices.MarshalUtils
{
    internal class IntPtrWrapper : IDisposable
    {
        public IntPtr Ptr { get; private set; } = IntPtr.Zero;

        public IntPtrWrapper(object obj)
        {
            _ = Ptr;
            Ptr = Marshal.AllocHGlobal(Marshal.SizeOf(obj));
            Marshal.StructureToPtr(obj, Ptr, false);
        }

        ~IntPtrWrapper()
        {
            if (Ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Ptr);
                Ptr = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            if (Ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Ptr);
                Ptr = IntPtr.Zero;
            }
            // The memory is already freed here, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        public static implicit operator IntPtr(IntPtrWrapper w)
        {
            return w.Ptr;
        }
    }
}
