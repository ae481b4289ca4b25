/*
 * Reads the phone's manufacturer, model, revision, serial number and subscriber number once, when
 * an instance is constructed, through the Windows CE telephony API. GetDeviceInfo initializes
 * TAPI, negotiates a version for device 0, opens that line, asks lineGetGeneralInfo for a
 * LINEGENERALINFO block and copies its variable-length strings into private fields exposed by
 * read-only properties. A failed initialize, negotiate, open or second info call releases what was
 * opened so far and returns, leaving every property null. A string whose size or offset is zero is
 * left null as well.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace LORROLIO.Native
{
    //https://techlibrary.hp.com/sscl/images/HP_TechCenter/TAPI/TAPI_BrdMisc.h
    //https://techlibrary.hp.com/sscl/images/HP_TechCenter/TAPI/TAPI_Common.h
    //https://techlibrary.hp.com/sscl/images/HP_TechCenter/TAPI/TAPI_Device.h
    //http://social.msdn.microsoft.com/Forums/en-US/7309d72a-4ac0-4fa0-91d2-a2e6d9808abd/how-to-get-signal-information-on-windows-mobile-devices?forum=mobiledev
    public class DeviceInfo
    {
        /// <summary>
        /// Private P/Invoke declarations; every entry point comes from coredll except
        /// lineGetGeneralInfo, which comes from cellcore.
        /// </summary>
        private class NativeTapi
        {
            [DllImport("coredll", EntryPoint = "lineInitializeEx")]
            public static extern int lineInitializeEx(out IntPtr lpm_hLineApp, IntPtr hInstance, IntPtr lpfnCallback, string lpszFriendlyAppName, out int lpdwNumDevs, ref int lpdwAPIVersion, ref LINEINITIALIZEEXPARAMS lpLineInitializeExParams);

            [DllImport("coredll", EntryPoint = "lineNegotiateAPIVersion")]
            public static extern int lineNegotiateAPIVersion(IntPtr m_hLineApp, int dwDeviceID, int dwAPILowVersion, int dwAPIHighVersion, out int lpdwAPIVersion, out LINEEXTENSIONID lpExtensionID);

            [DllImport("coredll", EntryPoint = "lineOpen")]
            public static extern int lineOpen(IntPtr m_hLineApp, int dwDeviceID, out IntPtr lphLine, int dwAPIVersion, int dwExtVersion, IntPtr dwCallbackInstance, int dwPrivileges, int dwMediaModes, IntPtr lpCallParams);

            [DllImport("cellcore", EntryPoint = "lineGetGeneralInfo")]
            public static extern int lineGetGeneralInfo(IntPtr hLine, byte[] bytes);

            [DllImport("coredll", EntryPoint = "lineShutdown")]
            public static extern int lineShutdown(IntPtr m_hLineApp);

            [DllImport("coredll", EntryPoint = "lineClose")]
            public static extern int lineClose(IntPtr hLine);

            [DllImport("coredll", EntryPoint = "lineGetAddressCaps")]
            public static extern int lineGetAddressCaps(IntPtr hLineApp, int dwDeviceID, int dwAddressID, int dwAPIVersion, int dwExtVersion, byte[] lpAddressCaps);
        }

        /// <summary>
        /// Sequential layout with Pack = 1 keeps the field order and sizes in the declared
        /// sequence; dwTotalSize is filled from Marshal.SizeOf before the call.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct LINEINITIALIZEEXPARAMS
        {
            public uint dwTotalSize;
            public uint dwNeededSize;
            public uint dwUsedSize;
            public uint dwOptions;
            public IntPtr hEvent;
            public IntPtr hCompletionPort;
            public uint dwCompletionKey;
        }

        [StructLayoutAttribute(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct LINEEXTENSIONID
        {
            public IntPtr dwExtensionID0;
            public IntPtr dwExtensionID1;
            public IntPtr dwExtensionID2;
            public IntPtr dwExtensionID3;
        }

        /// <summary>
        /// Never passed to native code directly. Only its size is used, and its thirteen 4-byte
        /// fields give the byte offsets read from the raw buffer: dwManufacturerSize at 3*4 = 12
        /// and dwManufacturerOffset at 16.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct LINEGENERALINFO
        {
            public int dwTotalSize;
            public int dwNeededSize;
            public int dwUsedSize;
            public int dwManufacturerSize;
            public int dwManufacturerOffset;
            public int dwModelSize;
            public int dwModelOffset;
            public int dwRevisionSize;
            public int dwRevisionOffset;
            public int dwSerialNumberSize;
            public int dwSerialNumberOffset;
            public int dwSubscriberNumberSize;
            public int dwSubscriberNumberOffset;
        }

        #region variables
        private string _manufacture;
        private string _model;
        private string _revision;
        private string _serialNumber;
        private string _subscriberID;
        #endregion
        #region property
        public string Manufacture
        {
            get { return _manufacture; }
        }
        public string Model
        {
            get { return _model; }
        }
        public string Revision
        {
            get { return _revision; }
        }
        public string SerialNumber
        {
            get { return _serialNumber; }
        }
        public string SubscriberID
        {
            get { return _subscriberID; }
        }
        #endregion
        /// <summary>
        /// All native work happens here synchronously, so constructing an instance blocks until the
        /// telephony calls return.
        /// </summary>
        public DeviceInfo()
        {
            GetDeviceInfo();
        }
        private void GetDeviceInfo()
        {
            IntPtr appHandle;
            int numDevs;
            // Passed by reference, so lineInitializeEx may overwrite it.
            int versionHighInt = 0x20000;
            LINEINITIALIZEEXPARAMS lineInitializeExParams = new LINEINITIALIZEEXPARAMS();
            // Tells the API how large the caller's structure is.
            lineInitializeExParams.dwTotalSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(lineInitializeExParams);
            lineInitializeExParams.dwNeededSize = lineInitializeExParams.dwTotalSize;
            lineInitializeExParams.dwUsedSize = lineInitializeExParams.dwUsedSize;
            lineInitializeExParams.dwOptions = 0x02;
            lineInitializeExParams.hEvent = IntPtr.Zero;
            lineInitializeExParams.hCompletionPort = IntPtr.Zero;
            // Passes a null friendly name and zero handles; appHandle and numDevs are outputs, and
            // numDevs is not read afterwards. On a non-zero result nothing has been opened yet, so
            // the method returns without cleanup.
            int lineInitializeExResult = NativeTapi.lineInitializeEx(out appHandle, IntPtr.Zero, IntPtr.Zero, null, out numDevs, ref versionHighInt, ref lineInitializeExParams);
            if (lineInitializeExResult != 0)
            {
                return;
            }
            int lineNegotiateAPIVersionResult;
            int apiVersion;
            int dwAPILowVersion = 0x00010004;
            int dwAPIHighVersion = 0x00020000;
            LINEEXTENSIONID linexExtensionId;
            // Negotiates for device 0 only; apiVersion receives the agreed version, which lineOpen
            // then uses.
            lineNegotiateAPIVersionResult = NativeTapi.lineNegotiateAPIVersion(appHandle, 0, dwAPILowVersion, dwAPIHighVersion, out apiVersion, out linexExtensionId);
            if (lineNegotiateAPIVersionResult != 0)
            {
                NativeTapi.lineShutdown(appHandle);
                return;
            }
            IntPtr lineHandle = IntPtr.Zero;
            // From here on both handles must be released, so failures after this point close the
            // line before shutting down.
            lineNegotiateAPIVersionResult = NativeTapi.lineOpen(appHandle, 0, out lineHandle, apiVersion, 0, IntPtr.Zero, 0x02, 0x04, IntPtr.Zero);
            if (lineNegotiateAPIVersionResult != 0)
            {
                NativeTapi.lineShutdown(appHandle);
                return;
            }
            // First pass: a 52-byte buffer (13 Int32 fields with Pack = 1) whose first four bytes
            // hold its own size as dwTotalSize.
            int capsLen = Marshal.SizeOf(new LINEGENERALINFO());
            byte[] caps = new byte[capsLen];
            byte[] len = System.BitConverter.GetBytes(capsLen);
            for (int n = 0; n < len.Length; n++)
            {
                caps[n] = len[n];
            }
            lineNegotiateAPIVersionResult = NativeTapi.lineGetGeneralInfo(lineHandle, caps);
            // Bytes 4 to 7 hold dwNeededSize, the full size including the strings. The buffer is
            // reallocated to that size, and its total size is written again before the second
            // call.
            capsLen = System.BitConverter.ToInt32(caps, 4);
            caps = new byte[capsLen];
            len = System.BitConverter.GetBytes(capsLen);
            for (int n = 0; n < len.Length; n++)
            {
                caps[n] = len[n];
            }
            lineNegotiateAPIVersionResult = NativeTapi.lineGetGeneralInfo(lineHandle, caps);
            if (lineNegotiateAPIVersionResult != 0)
            {
                NativeTapi.lineClose(lineHandle);
                NativeTapi.lineShutdown(appHandle);
                return;
            }
            // Each string is located by a size and offset pair read at fixed byte positions; a
            // size or offset of zero leaves the property null.
            int v1len = BitConverter.ToInt32(caps, 12);
            int v1off = BitConverter.ToInt32(caps, 16);
            if (v1len > 0 && v1off > 0)
            {
                // Decodes the bytes as UTF-16 (Encoding.Unicode, reached through ASCIIEncoding),
                // so v1len counts bytes: 16 bytes give 8 characters. The text is then cut at the
                // first null character.
                _manufacture = ASCIIEncoding.Unicode.GetString(caps, v1off, v1len);
                _manufacture = _manufacture.Substring(0, _manufacture.IndexOf('\0'));
            }
            // Model pair at bytes 20 and 24, matching dwModelSize and dwModelOffset.
            v1len = BitConverter.ToInt32(caps, 20);
            v1off = BitConverter.ToInt32(caps, 24);
            if (v1len > 0 && v1off > 0)
            {
                _model = ASCIIEncoding.Unicode.GetString(caps, v1off, v1len);
                _model = _model.Substring(0, _model.IndexOf('\0'));
            }
            // Revision pair at bytes 28 and 32.
            v1len = BitConverter.ToInt32(caps, 28);
            v1off = BitConverter.ToInt32(caps, 32);
            if (v1len > 0 && v1off > 0)
            {
                _revision = ASCIIEncoding.Unicode.GetString(caps, v1off, v1len);
                _revision = _revision.Substring(0, _revision.IndexOf('\0'));
            }
            // Serial number pair at bytes 36 and 40.
            v1len = BitConverter.ToInt32(caps, 36);
            v1off = BitConverter.ToInt32(caps, 40);
            if (v1len > 0 && v1off > 0)
            {
                _serialNumber = ASCIIEncoding.Unicode.GetString(caps, v1off, v1len);
                _serialNumber = _serialNumber.Substring(0, _serialNumber.IndexOf('\0'));
            }
            // Subscriber number pair at bytes 44 and 48, the last two fields of the structure.
            v1len = BitConverter.ToInt32(caps, 44);
            v1off = BitConverter.ToInt32(caps, 48);
            if (v1len > 0 && v1off > 0)
            {
                _subscriberID = ASCIIEncoding.Unicode.GetString(caps, v1off, v1len);
                _subscriberID = _subscriberID.Substring(0, _subscriberID.IndexOf('\0'));
            }
            // The success path releases the line before the TAPI instance, the same order as the
            // failure paths.
            NativeTapi.lineClose(lineHandle);
            NativeTapi.lineShutdown(appHandle);
        }
    }
}
