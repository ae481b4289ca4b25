// Stand-in for OpenNETCF.Runtime.InteropServices.MarshalEx: hands on to the runtime's own Marshal.
using System;
using System.Runtime.InteropServices;

namespace OpenNETCF.Runtime.InteropServices
{
    public static class MarshalEx
    {
        public static int GetLastWin32Error()
        {
            return Marshal.GetLastWin32Error();
        }

        /// <summary>Reads length UTF-16 characters starting offset bytes after ptr.</summary>
        public static string PtrToStringUni(IntPtr ptr, int offset, int length)
        {
            return Marshal.PtrToStringUni(new IntPtr(ptr.ToInt64() + offset), length);
        }

        public static void FreeHGlobal(IntPtr hglobal)
        {
            Marshal.FreeHGlobal(hglobal);
        }
    }
}
