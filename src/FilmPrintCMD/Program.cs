/*
 * A command-line client that validates one command and its options, then forwards it to the
 * running print application over IPC remoting and returns the outcome as the exit code. Run parses
 * the arguments, Check dispatches on the command name to that command's validator, and only a
 * result of zero or more lets Execute connect and call the matching remote method. The options
 * stay in the parser between stages, and one command may rewrite its value there during Check.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using FilmPrint;
using static FilmPrint.Common;

namespace FilmPrintCMD
{
    class Command
    {
        Arguments paser;
        public Command()
        {
            paser = new Arguments();
        }
        /// <summary>
        /// The count from Parse only gates the next step; Check and Execute read the options
        /// themselves from the parser.
        /// </summary>
        public int Run(string[] args)
        {
            int ret = paser.Parse(args);
            if (ret < 0)
                ret = (int)ErrCode.PROGRAM_ERROR;
            if (ret >= 0)
                ret = Check();
            if (ret >= 0)
                ret = Execute();
            return ret;
        }
        /// <summary>
        /// The command name is the value under the empty key, matched case-sensitively. With no
        /// command, only a call with no switches at all succeeds with 0, and a switch without a
        /// command gives NO_COMMAND.
        /// </summary>
        int Check()
        {
            if(paser[""].IsNullOrEmpty())
            {
                if (paser.AllowKeys(""))
                    return 0;
            }
            else
            {
                switch (paser[""])
                {
                    case "AddJob":
                        return CheckAddJob();
                    case "ClearJob":
                        return CheckClearJob();
                    case "DeleteJob":
                        return CheckDeleteJob();
                    case "StartFilmPrint":
                        return CheckStartFilmPrint();
                    case "PauseFilmPrint":
                        return CheckPauseFilmPrint();
                    case "GetFilmPrintStatus":
                        return CheckGetFilmPrintStatus();
                    case "GetJobStatus":
                        return CheckGetJobStatus();
                    case "GetQueue":
                        return CheckGetQueue();
                    case "GetLog":
                        return CheckGetLog();
                    default:
                        return (int)ErrCode.INVALID_COMMAND;
                }
            }
            return (int)ErrCode.NO_COMMAND;
        }
        /// <summary>
        /// Repeats the command list, so a name that passed Check but is missing here returns
        /// INVALID_COMMAND_2.
        /// </summary>
        int Execute()
        {
            if (paser[""].IsNullOrEmpty())
                return 0;
            switch (paser[""])
            {
                case "AddJob":
                case "ClearJob":
                case "DeleteJob":
                case "StartFilmPrint":
                case "PauseFilmPrint":
                case "GetFilmPrintStatus":
                case "GetJobStatus":
                case "GetQueue":
                case "GetLog":
                    return ExecuteWithICP();
                default:
                    return (int)ErrCode.INVALID_COMMAND_2;
            }
        }
        /// <summary>
        /// Treats the named mutex "FilmPrint" as a sign that the application is running. If
        /// WaitOne(0) cannot acquire it, another process holds it and the result is true. If this
        /// thread acquires it, no one else holds it, so finally releases it and the result is
        /// false.
        /// </summary>
        bool CheckFilmPrintStarted()
        {
            const string MutexName = "FilmPrint";
            using (var mtx = new Mutex(false, MutexName))
            {
                bool bCanCreate = false;
                try
                {
                    try
                    {
                        bCanCreate = mtx.WaitOne(0, false);
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex is now owned by this thread, so setting the flag
                        // makes finally release it. The application is reported as not running.
                        bCanCreate = true;
                        return false;
                    }
                    if (!bCanCreate)
                        return true;
                    return false;
                }
                finally
                {
                    if (bCanCreate)
                        mtx.ReleaseMutex();
                    mtx.Close();
                }
            }
        }
        /// <summary>
        /// Registers a new client IPC channel for this one call, secured except under Mono, and
        /// finally unregisters it whatever the outcome. The URL names the IPC port and object URI
        /// that the application must publish.
        /// </summary>
        int ExecuteWithICP()
        {
            IpcClientChannel clientChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(clientChannel, !IS_MONO);
            FilmPrint.RemoteFilmPrint remObject = (FilmPrint.RemoteFilmPrint)Activator.GetObject(
                typeof(FilmPrint.RemoteFilmPrint),
                @"ipc://FilmPrintProcess/FilmPrint");
            int ret = 0;
            try
            {
                // GetObject only builds a proxy; checking the mutex first avoids a remote call
                // that would fail when the application is absent. Under Mono the mutex is not
                // seen across processes, so the failed call itself tells.
                if (IS_MONO || CheckFilmPrintStarted())
                {
                    switch (paser[""])
                    {
                        case "AddJob":
                            ret = ExecuteAddJob(remObject);
                            break;
                        case "ClearJob":
                            ret = ExecuteClearJob(remObject);
                            break;
                        case "DeleteJob":
                            ret = ExecuteDeleteJob(remObject);
                            break;
                        case "StartFilmPrint":
                            ret = ExecuteStartFilmPrint(remObject);
                            break;
                        case "PauseFilmPrint":
                            ret = ExecutePauseFilmPrint(remObject);
                            break;
                        case "GetFilmPrintStatus":
                            ret = ExecuteGetFilmPrintStatus(remObject);
                            break;
                        case "GetJobStatus":
                            ret = ExecuteGetJobStatus(remObject);
                            break;
                        case "GetQueue":
                            ret = ExecuteGetQueue(remObject);
                            break;
                        case "GetLog":
                            ret = ExecuteGetLog(remObject);
                            break;
                        default:
                            return (int)ErrCode.INVALID_COMMAND_2;
                    }
                    return ret;
                }
                return (int)ErrCode.APP_NOT_LAUNCH;
            }
            catch (RemotingException) when (IS_MONO)
            {
                return (int)ErrCode.APP_NOT_LAUNCH;
            }
            finally
            {
                ChannelServices.UnregisterChannel(clientChannel);
            }
        }
        /// <summary>
        /// Requires both /A and /Q. /A must name an existing file, and /Q must be a non-negative
        /// integer, with 0 accepted. When several checks fail, the first in order wins: a missing
        /// /A together with a bad /Q gives AJ_NO_A_OPTION.
        /// </summary>
        int CheckAddJob()
        {
            if (!paser.AllowKeys("", "A", "Q"))
                return (int)ErrCode.AJ_INVALID_OPTION;
            if (paser["A"].IsExist())
            {
                if (!paser["A"].IsFileExist())
                    return (int)ErrCode.AJ_PRINT_DATA_NOT_FOUND;
            }
            else
                return (int)ErrCode.AJ_NO_A_OPTION;
            if (paser["Q"].IsExist())
            {
                if (!paser["Q"].IsInteger() || paser["Q"].ToInteger() < 0)
                    return (int)ErrCode.AJ_NOT_INTEGER;
            }
            else
                return (int)ErrCode.AJ_NO_Q_OPTION;
            return 0;
        }
        int ExecuteAddJob(FilmPrint.RemoteFilmPrint remObjFilmPrint)
        {
            // The application opens the file from its own folder, so it gets the full path.
            string filePath = paser["A"].ToFilePath();
            // CheckAddJob has rejected negatives, which Convert.ToUInt32 would throw on.
            uint num = Convert.ToUInt32(paser["Q"]);
            string jobId = "";
            int ret = remObjFilmPrint.AddJob(
                filePath,
                num,
                ref jobId);
            // Writes the returned job ID to standard output with no newline, even when ret reports
            // a failure. It stays "" if the handler did not set it.
            Console.Write(jobId);
            return ret;
        }
        /// <summary>
        /// /J must be present and carry a value; "/J" alone reads as empty and gives DJ_NO_JOB_ID.
        /// </summary>
        int CheckDeleteJob()
        {
            if (!paser.AllowKeys("", "J"))
                return (int)ErrCode.DJ_INVALID_OPTION;
            if (paser["J"].IsExist())
            {
                if (paser["J"].IsNullOrEmpty())
                    return (int)ErrCode.DJ_NO_JOB_ID;
            }
            else
                return (int)ErrCode.DJ_NO_J_OPTION;
            return 0;
        }
        int ExecuteDeleteJob(FilmPrint.RemoteFilmPrint remObjFilmPrint)
        {
            string jobID = paser["J"];
            return remObjFilmPrint.DeleteJob(jobID);
        }
        /// <summary>
        /// ClearJob, like PauseFilmPrint, accepts no options.
        /// </summary>
        int CheckClearJob()
        {
            if (!paser.AllowKeys(""))
                return (int)ErrCode.CJ_INVALID_OPTION;
            return 0;
        }
        int ExecuteClearJob(FilmPrint.RemoteFilmPrint remObjFilmPrint)
        {
            return remObjFilmPrint.ClearJob();
        }
        /// <summary>
        /// /P accepts VIRTUAL_PRINTER, an installed printer name, an IPv4 address, or a host name
        /// that resolves to IPv4. The host name is rewritten in the parser to its address, so
        /// ExecuteStartFilmPrint sends the address. Anything else gives SFP_PRINTER_NOT_FOUND.
        /// </summary>
        int CheckStartFilmPrint()
        {
            if (!paser.AllowKeys("", "P"))
                return (int)ErrCode.SFP_INVALID_OPTION;
            if (paser["P"].IsExist())
            {
                if (paser["P"] == VIRTUAL_PRINTER)
                {
                }
                else if (paser["P"].IsExist() && !paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
                {
                    // A host name that is not an installed printer is replaced with its IPv4
                    // address before it is sent; an IPv4 address is sent as given.
                    if (paser["P"].IsHostName())
                        paser["P"] = paser["P"].ToIPAddress();
                    else
                    {
                        if (!paser["P"].IsPrinter() && !paser["P"].IsIPAddress())
                            return (int)ErrCode.SFP_PRINTER_NOT_FOUND;
                        else
                            return (int)ErrCode.SFP_UNKNOWN_ERROR;
                    }
                }
            }
            else
                return (int)ErrCode.SFP_NO_P_OPTION;
            return 0;
        }
        int ExecuteStartFilmPrint(FilmPrint.RemoteFilmPrint remObjFilmPrint)
        {
            string printer = paser["P"];
            return remObjFilmPrint.StartFilmPrint(printer);
        }
        int CheckPauseFilmPrint()
        {
            if (!paser.AllowKeys(""))
                return (int)ErrCode.PFP_INVALID_OPTION;
            return 0;
        }
        int ExecutePauseFilmPrint(FilmPrint.RemoteFilmPrint remObjFilmPrint)
        {
            return remObjFilmPrint.PauseFilmPrint();
        }
        /// <summary>
        /// /QS must have a value that GetFullPath accepts, and the file need not exist. "/QS" alone
        /// gives GFPS_NO_STATUS_PATH.
        /// </summary>
        int CheckGetFilmPrintStatus()
        {
            if (!paser.AllowKeys("", "QS"))
                return (int)ErrCode.GFPS_INVALID_OPTION;
            if (paser["QS"].IsExist())
            {
                if (paser["QS"].IsNull() || paser["QS"].IsEmpty())
                    return (int)ErrCode.GFPS_NO_STATUS_PATH;
                else if (!paser["QS"].IsFilePath())
                    return (int)ErrCode.GFPS_INVALID_STATUS_PATH;
                else if (paser["QS"].IsExist() && !paser["QS"].IsEmptyOrFilePath())
                    return (int)ErrCode.GFPS_INVALID_STATUS_PATH;
            }
            else
                return (int)ErrCode.GFPS_NO_QS_OPTION;
            return 0;
        }
        /// <summary>
        /// A relative path is joined to the client executable's folder, not to the current
        /// directory, so "out.txt" becomes StartupPath\out.txt before it is sent.
        /// </summary>
        int ExecuteGetFilmPrintStatus(FilmPrint.RemoteFilmPrint remObjFilmPrint)
        {
            string filename = paser["QS"];
            if (!Path.IsPathRooted(filename))
                filename = System.Windows.Forms.Application.StartupPath + "\\" + filename;
            return remObjFilmPrint.GetFilmPrintStatus(filename);
        }
        /// <summary>
        /// /J is validated first, in the same way as for DeleteJob, and then /JS in the same way as
        /// /QS.
        /// </summary>
        int CheckGetJobStatus()
        {
            if (!paser.AllowKeys("", "J", "JS"))
                return (int)ErrCode.GJS_INVALID_OPTION;
            if (paser["J"].IsExist())
            {
                if (paser["J"].IsNullOrEmpty())
                    return (int)ErrCode.GJS_NO_JOB_ID;
            }
            else
                return (int)ErrCode.GJS_NO_J_OPTION;
            if (paser["JS"].IsExist())
            {
                if (paser["JS"].IsNull() || paser["JS"].IsEmpty())
                    return (int)ErrCode.GJS_NO_STATUS_PATH;
                else if (!paser["JS"].IsFilePath())
                    return (int)ErrCode.GJS_INVALID_STATUS_PATH;
                else if (paser["JS"].IsExist() && !paser["JS"].IsEmptyOrFilePath())
                    return (int)ErrCode.GJS_INVALID_STATUS_PATH;
            }
            else
                return (int)ErrCode.GJS_NO_JS_OPTION;
            return 0;
        }
        /// <summary>
        /// /JS follows the same rooting rule as ExecuteGetFilmPrintStatus.
        /// </summary>
        int ExecuteGetJobStatus(FilmPrint.RemoteFilmPrint remObjFilmPrint)
        {
            string jobId = paser["J"];
            string filename = paser["JS"];
            if (!Path.IsPathRooted(filename))
                filename = System.Windows.Forms.Application.StartupPath + "\\" + filename;
            return remObjFilmPrint.GetJobStatus(jobId, filename);
        }
        /// <summary>
        /// /QL is validated in the same way as /QS.
        /// </summary>
        int CheckGetQueue()
        {
            if (!paser.AllowKeys("", "QL"))
                return (int)ErrCode.GQ_INVALID_OPTION;
            if (paser["QL"].IsExist())
            {
                if (paser["QL"].IsNull() || paser["QL"].IsEmpty())
                    return (int)ErrCode.GQ_NO_STATUS_PATH;
                else if (!paser["QL"].IsFilePath())
                    return (int)ErrCode.GQ_INVALID_STATUS_PATH;
                else if (paser["QL"].IsExist() && !paser["QL"].IsEmptyOrFilePath())
                    return (int)ErrCode.GQ_INVALID_STATUS_PATH;
            }
            else
                return (int)ErrCode.GQ_NO_QL_OPTION;
            return 0;
        }
        /// <summary>
        /// /QL follows the same rooting rule as ExecuteGetFilmPrintStatus.
        /// </summary>
        int ExecuteGetQueue(FilmPrint.RemoteFilmPrint remObjFilmPrint)
        {
            string filename = paser["QL"];
            if (!Path.IsPathRooted(filename))
                filename = System.Windows.Forms.Application.StartupPath + "\\" + filename;
            return remObjFilmPrint.GetQueue(filename);
        }
        /// <summary>
        /// /L is validated in the same way as /QS.
        /// </summary>
        int CheckGetLog()
        {
            if (!paser.AllowKeys("", "L"))
                return (int)ErrCode.GL_INVALID_OPTION;
            if (paser["L"].IsExist())
            {
                if (paser["L"].IsNull() || paser["L"].IsEmpty())
                    return (int)ErrCode.GL_NO_STATUS_PATH;
                else if (!paser["L"].IsFilePath())
                    return (int)ErrCode.GL_INVALID_STATUS_PATH;
                else if (paser["L"].IsExist() && !paser["L"].IsEmptyOrFilePath())
                    return (int)ErrCode.GL_INVALID_STATUS_PATH;
            }
            else
                return (int)ErrCode.GL_NO_L_OPTION;
            return 0;
        }
        /// <summary>
        /// /L follows the same rooting rule as ExecuteGetFilmPrintStatus.
        /// </summary>
        int ExecuteGetLog(FilmPrint.RemoteFilmPrint remObjFilmPrint)
        {
            string filename = paser["L"];
            if (!Path.IsPathRooted(filename))
                filename = System.Windows.Forms.Application.StartupPath + "\\" + filename;
            return remObjFilmPrint.GetLog(filename);
        }
    }
    class Program
    {
        /// <summary>
        /// Run's result becomes the process exit code, so a calling script reads ErrCode values
        /// from the exit status.
        /// </summary>
        static int Main(string[] args)
        {
            Command cmd = new Command();
            return cmd.Run(args);
        }
    }
}
