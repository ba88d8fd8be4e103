/*
 * Lets only one FilmPrint process run at a time. Main tries to take a named mutex without waiting.
 * If another process holds it, Main brings that process's window forward and exits. Otherwise it
 * publishes one RemoteFilmPrint object over an IPC channel and hands the same object to the main
 * form. When the form closes, it unregisters the channel and releases the mutex.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Forms;
using static FilmPrint.Common;

namespace FilmPrint
{
    /// <summary>
    /// Holds the named mutex FilmPrintCMD checks and serves RemoteFilmPrint at
    /// ipc://FilmPrintProcess/FilmPrint while the main window runs.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            const string MutexName = "FilmPrint";
            using (var mtx = new Mutex(false, MutexName))
            {
                bool bOwned;
                try
                {
                    // A zero timeout returns at once, so a second launch never blocks behind the
                    // first.
                    bOwned = mtx.WaitOne(0, false);
                }
                catch (AbandonedMutexException)
                {
                    // Its former owner exited; the mutex is now ours.
                    bOwned = true;
                }
                if (!bOwned)
                {
                    ShowRunningFilmPrint();
                    return;
                }
                IpcServerChannel serverChannel = new IpcServerChannel("FilmPrintProcess");
                // The second argument turns channel security on only when IS_MONO is false.
                ChannelServices.RegisterChannel(serverChannel, !IS_MONO);
                RemoteFilmPrint remObject = new RemoteFilmPrint();
                RemotingServices.Marshal(remObject, "FilmPrint");
                try
                {
                    Application.EnableVisualStyles();
                    Application.Run(new FilmPrintForm(remObject));
                }
                finally
                {
                    // The finally block runs even if the form throws, so the port name and mutex
                    // are freed for the next launch.
                    ChannelServices.UnregisterChannel(serverChannel);
                    mtx.ReleaseMutex();
                }
            }
        }
        /// <summary>
        /// Restores and brings to the front the window of the FilmPrint that holds the mutex.
        /// </summary>
        static void ShowRunningFilmPrint()
        {
            Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                // The current process matches its own name, so it is skipped.
                if (process.Id == current.Id)
                    continue;
                IntPtr hWnd = process.MainWindowHandle;
                // A minimized window is restored first; bringing it to the foreground alone would
                // leave it iconic.
                if (Win32Api.IsIconic(hWnd))
                    Win32Api.ShowWindowAsync(hWnd, SW_RESTORE);
                Win32Api.SetForegroundWindow(hWnd);
                // Only the first other matching process is activated.
                return;
            }
        }
    }
}
