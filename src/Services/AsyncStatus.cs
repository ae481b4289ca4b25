/*
 * Bundles a status message, an in-progress flag and an optional exception into one mutable object,
 * settable through constructors or properties.
 */
using System;

namespace LORROLIO.Services
{
    public class AsyncStatus
    {
        string m_statusMsg = "";
        bool m_isInProcess = false;
        Exception m_exception = null;
        
        /// <summary>
        /// Defaults: empty message, not in process, null exception.
        /// </summary>
        public AsyncStatus()
        { }

        /// <summary>
        /// Chains to the three-argument constructor with a null exception.
        /// </summary>
        public AsyncStatus(String msg, bool isInProccess)
            : this( msg,  isInProccess,null)
        { } 

        public AsyncStatus(String msg, bool isInProccess, Exception ex)
        {
            m_statusMsg = msg;
            m_isInProcess = isInProccess;
            m_exception = ex;
        }

        
        public string Message
        {
            get { return m_statusMsg; }
            set { m_statusMsg = value; }
        }

        public bool isInProcess
        {
            get { return m_isInProcess; }
            set { m_isInProcess = value; }
        }

        /// <summary>
        /// Null unless an exception was supplied.
        /// </summary>
        public Exception Exception
        {
            get { return m_exception; }
            set { m_exception = value; }
        }
    }
}
