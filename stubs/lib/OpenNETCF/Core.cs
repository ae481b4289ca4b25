// Stand-in for OpenNETCF.Win32.Core.FormatMessage: the system text for an error code comes from the runtime's Win32Exception table.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace OpenNETCF.Win32
{
    public static class Core
    {
        [Flags]
        public enum FormatMessageFlags
        {
            AllocateBuffer = 0x00000100,
            FromSystem = 0x00001000
        }

        /// <summary>
        /// With AllocateBuffer and FromSystem, allocates the message for messageId as UTF-16 (to be
        /// released with FreeHGlobal) and returns its length in characters; 0 when the system has
        /// no text for the code.
        /// </summary>
        public static int FormatMessage(FormatMessageFlags flags, int source, int messageId, int languageId,
            out IntPtr buffer, int size, int[] arguments)
        {
            buffer = IntPtr.Zero;
            if ((flags & FormatMessageFlags.FromSystem) == 0 || (flags & FormatMessageFlags.AllocateBuffer) == 0)
                return 0;
            string text = new Win32Exception(messageId).Message;
            // Mono names codes it has no text for this way.
            if (string.IsNullOrEmpty(text) || text.StartsWith("mono-io-layer-error"))
                return 0;
            buffer = Marshal.StringToHGlobalUni(text);
            return text.Length;
        }
    }
}
