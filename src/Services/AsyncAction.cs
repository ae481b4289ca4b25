using System;
using System.Collections.Generic;
using System.Threading;
using LORROLIO.Exceptions;
using System.Net;

namespace LORROLIO.Services
{
    /// <summary>
    /// Runs one action on a background thread and raises AsyncStatusChanged when it starts and
    /// again when it ends.
    /// </summary>
    class AsyncAction
    {
        public event AsyncServiceDelegate AsyncStatusChanged;
        public delegate void Action( AsyncAction async );

        private Thread _thread;
        public bool cancelFlag;
        public List<Object> state;

        /// <summary>
        /// One status object is shared by every event, so handlers must read it during the call
        /// rather than keep it.
        /// </summary>
        private AsyncStatus m_status = new AsyncStatus( );
        private AsyncAction.Action m_action = null;
        private Exception m_exception = null;

        public AsyncAction( Action action )
        {
            m_action = action;
            cancelFlag = false;
            state = new List<Object>( );
        }

        private void raiseStatusChanged( bool isInPropgress, Exception ex )
        {
            if ( AsyncStatusChanged != null )
            {
                m_status.isInProcess = isInPropgress;
                m_status.Exception = ex;

                AsyncStatusChanged( this, m_status );

                // Cleared after the listeners ran so the next event does not carry an earlier
                // exception.
                m_status.Exception = null;
            }
        }

        public String Message
        {
            set
            {
                m_status.Message = value;
            }
            get
            {
                return m_status.Message;
            }
        }

        /// <summary>
        /// This Rutine destroy the threads references and change operation status
        /// </summary>
        private void finalize( )
        {
            _thread = null;
            state = new List<Object>( );
            raiseStatusChanged( false, m_exception );
        }

        /// <summary>
        /// This Rutine Starts the thread
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        public void start( )
        {
            // A call while a thread is running does nothing, because _thread returns to null only
            // when the run ends or is cancelled.
            if ( _thread == null )
            {
                m_exception = null;
                ThreadStart threadStart = new ThreadStart( work );
                _thread = new Thread( threadStart );

                raiseStatusChanged( true, m_exception );
                _thread.Start( );
            }
        }

        private void work( )
        {
            try
            {
                cancelFlag = false;
                m_action( this );
            }
            catch ( ThreadAbortException ex )
            {
                ExceptionHandler.Handle( this, ex );
            }
            catch ( WebException ex ) when ( ex.InnerException is ThreadAbortException )
            {
                // Mono wraps an abort during a request in a WebException: a cancel, not a failure.
            }
            catch ( Exception ex )
            {
                // Only the message is kept (plus status and response for a WebException), so
                // LastException has no original stack trace.
                if ( ex is WebException )
                {
                    m_exception = new WebException( ex.Message, ex.InnerException, ( ex as WebException ).Status, ( ex as WebException ).Response );
                }
                else if ( ex != null )
                {
                    m_exception = new Exception( ex.Message );
                }
            }
            finally
            {
                // Runs on success, failure and abort alike, so the end event comes from the worker
                // thread, unless cancel took the thread and raised it already.
                if ( Interlocked.CompareExchange( ref _thread, null, Thread.CurrentThread ) == Thread.CurrentThread )
                    finalize( );
            }
        }

        /// <summary>
        /// This Rutine cancels the action
        /// </summary>
        public void cancel( )
        {
            Thread thread = _thread;
            if ( thread != null && Interlocked.CompareExchange( ref _thread, null, thread ) == thread )
            {
                thread.Abort( );
                // After the abort the end event is raised from the caller's thread.
                cancelFlag = true;
                finalize( );
            }
        }

        public Exception LastException
        {
            get
            {
                return m_exception;
            }
        }
    }
}
