using System;

using OpenNETCF.Runtime.InteropServices;

namespace OpenNETCF.Win32
{
	/// <summary>
	/// Exception class thrown on Win32 API failures
	/// </summary>
	/// <remarks>
	/// This exception class automatically calls Kernel.GetLastError 
	/// and retrieves the Win32 error message and appends it to the
	/// passed message
	/// </remarks>
	public class WinAPIException : Exception
	{
		/// <summary>
		/// Zero when built from another exception rather than from a failed API call.
		/// </summary>
		private int win32Error;

		/// <summary>
		/// Creates a new WinAPIException
		/// </summary>
		/// <param name="Message">Exception message</param>
		public WinAPIException(string Message) : base(Message + " " + GetErrorMessage(MarshalEx.GetLastWin32Error()))
		{
			win32Error = MarshalEx.GetLastWin32Error();
		}

        /// <summary>
        /// Creates a new WinAPIException
        /// </summary>
        /// <param name="ex">Exception whose message is used</param>
        public WinAPIException(Exception ex)
            : base(ex.Message)
        {
            win32Error = 0;
        }

		/// <summary>
		/// Creates a new WinAPIException
		/// </summary>
		/// <param name="Message">Exception message</param>
		/// <param name="ErrorCode">Win32 Error code</param>
		public WinAPIException(string Message, int ErrorCode) : base(Message + " " + GetErrorMessage(ErrorCode))
		{
			win32Error = ErrorCode;
		}

		/// <summary>
		/// Returns the Win32 error code
		/// </summary>
		public int Win32Error
		{
			get{return win32Error;}
		}

		/// <summary>
		/// When the system has no text for the code, returns for example "Error 5 (0x5)".
		/// </summary>
		internal static string GetErrorMessage(int ErrNo)
		{
		    IntPtr	pMsg;
			
			//Get the system message for this error code
			int length = Core.FormatMessage(Core.FormatMessageFlags.AllocateBuffer | Core.FormatMessageFlags.FromSystem, 0, ErrNo, 0, out pMsg, 0, null);
			
			//Did that work?
			if(length == 0)
				return string.Format("Error {0} (0x{0:X})", ErrNo);
			else
			{
				// length counts characters without the terminator, so the whole message is copied.
				string Msg = MarshalEx.PtrToStringUni(pMsg, 0, length);
				// The buffer FormatMessage allocated is released once its text has been copied.
				MarshalEx.FreeHGlobal(pMsg);
				return Msg;
			}
		}		
	}
}
