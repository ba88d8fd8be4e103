/*
 * Exposes the print application's operations to other processes as a remoting object. Each public
 * method forwards its arguments to the matching event and returns that handler's int result, or
 * PROGRAM_ERROR as an int when no handler is attached. The hosting side subscribes to the events,
 * and the command-line client calls the methods through a proxy over an IPC channel.
 */
using System;

namespace FilmPrint
{
    /// <summary>
    /// Deriving from MarshalByRefObject means remote callers hold a proxy, and the handlers run in
    /// the hosting process.
    /// </summary>
    public class RemoteFilmPrint : MarshalByRefObject
    {
        /// <summary>
        /// jobID is passed by ref so the handler can hand the new job's ID back to the caller
        /// across the remoting boundary.
        /// </summary>
        public delegate int AddJobEventHandler(string filePath, uint num, ref string jobID);
        public event AddJobEventHandler OnAddJob;
        public int AddJob(string filePath, uint num, ref string jobID)
        {
            // If several handlers are attached, the delegate call returns only the last handler's
            // result.
            if (OnAddJob != null)
                return OnAddJob(filePath, num, ref jobID);
            // PROGRAM_ERROR here means no handler is attached, which the caller cannot tell apart
            // from its own PROGRAM_ERROR.
            return (int)ErrCode.PROGRAM_ERROR;
        }

        public delegate int ClearJobEventHandler();
        public event ClearJobEventHandler OnClearJob;
        public int ClearJob()
        {
            if (OnClearJob != null)
                return OnClearJob();
            return (int)ErrCode.PROGRAM_ERROR;
        }

        public delegate int DeleteJobEventHandler(string jobID);
        public event DeleteJobEventHandler OnDeleteJob;
        public int DeleteJob(string jobID)
        {
            if (OnDeleteJob != null)
                return OnDeleteJob(jobID);
            return (int)ErrCode.PROGRAM_ERROR;
        }

        public delegate int StartFilmPrintEventHandler(string printer);
        public event StartFilmPrintEventHandler OnStartFilmPrint;
        public int StartFilmPrint(string printer)
        {
            if (OnStartFilmPrint != null)
                return OnStartFilmPrint(printer);
            return (int)ErrCode.PROGRAM_ERROR;
        }

        public delegate int PauseFilmPrintEventHandler();
        public event PauseFilmPrintEventHandler OnPauseFilmPrint;
        public int PauseFilmPrint()
        {
            if (OnPauseFilmPrint != null)
                return OnPauseFilmPrint();
            return (int)ErrCode.PROGRAM_ERROR;
        }

        public delegate int GetFilmPrintStatusEventHandler(string filename);
        public event GetFilmPrintStatusEventHandler OnGetFilmPrintStatus;
        public int GetFilmPrintStatus(string filename)
        {
            if (OnGetFilmPrintStatus != null)
                return OnGetFilmPrintStatus(filename);
            return (int)ErrCode.PROGRAM_ERROR;
        }

        public delegate int GetJobStatusEventHandler(string jobID, string filename);
        public event GetJobStatusEventHandler OnGetJobStatus;
        public int GetJobStatus(string jobID, string filename)
        {
            if(OnGetJobStatus != null)
                return OnGetJobStatus(jobID, filename);
            return (int)ErrCode.PROGRAM_ERROR;
        }

        public delegate int GetQueueEventHandler(string filename);
        public event GetQueueEventHandler OnGetQueue;
        public int GetQueue(string filename)
        {
            if(OnGetQueue != null)
                return OnGetQueue(filename);
            return (int)ErrCode.PROGRAM_ERROR;
        }

        public delegate int GetLogEventHandler(string filename);
        public event GetLogEventHandler OnGetLog;
        public int GetLog(string filename)
        {
            if (OnGetLog != null)
                return OnGetLog(filename);
            return (int)ErrCode.PROGRAM_ERROR;
        }

        /// <summary>
        /// Returning null gives the object an unlimited lease, so remoting never disconnects it for
        /// being idle between client calls.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
