using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace FilmPrint
{
#region 列挙型：エラーコード
    /// <summary>
    /// エラーコード
    /// </summary>
    public enum ErrCode
    {
        NO_ERROR = 0, // エラーなし
        /// <summary>
        /// Codes are negative so any value below zero reads as failure and NO_ERROR alone as
        /// success. Each group takes its own block of a thousand or a hundred, so the block
        /// identifies the source, e.g. -11006 falls in the aj block.
        /// </summary>
        PROGRAM_ERROR = -10000, // アプリケーション自体の不具合によるエラー
        NO_COMMAND = -10001, // コマンドが指定されていない
        INVALID_COMMAND = -10002, // コマンドが不正
        NO_OPTION = -10003, // オプションが指定されていない
        /// <summary>
        /// This is a separate value from INVALID_COMMAND so the screen display path can report its
        /// own rejection.
        /// </summary>
        INVALID_COMMAND_2 = -10004, // コマンドが不正（画面表示専用）
        APP_NOT_LAUNCH = -10005, // 画面表示が起動されていない

        /// <summary>
        /// Failures shared by several commands sit in this block rather than in any per-command
        /// block.
        /// </summary>
        FILE_OPEN = -10100, // ファイル操作でのエラー
        NO_SELECTED_PRINTER = -10101, // 印刷に使用するプリンターが選択されていない
        NO_PRINT_NUM = -10102, // 印刷枚数が指定されていない
        PRINT_DATA_NOT_FOUND = -10103, // 印刷用データファイルが見つからない
        IS_ERROR = -10104, // プリンターがエラー状態
        IS_INITIALIZING = -10105, // プリンターが初期化中
        NO_PRINTER = -10106, // 指定したプリンターが見つからない
        GET_STATUS_FAILED = -10107, // プリンターのステータス取得失敗
        CONNECTION_FAILED = -10108, // プリンターとの通信失敗
        PRINT_DATA_READ_FAILED = -10109, // 印刷用データファイルの読込み失敗
        PRINT_DATA_SEND_FAILED = -10110, // 印刷用データファイルの送信失敗
        CAN_NOT_START_PRINT = -10111, // 印刷開始コマンドの送信に失敗
        NO_PRINT_DATA = -10112, // 印刷用データがない
        APP_ALREADY_LAUNCHED = -10113, // 画面表示が既に起動中
        DISPLAYED_APP_ERROR = -10114, // 起動した画面表示でのエラー

        AJ_INVALID_OPTION = -11000, // aj コマンド オプションが不正
        AJ_NO_A_OPTION = -11001, // aj コマンド -aオプションがない
        AJ_PRINT_DATA_NOT_FOUND = -11002, // aj コマンド 印刷用データファイル見つからない
        AJ_INVALID_PRINT_DATA = -11003, // aj コマンド 印刷用データデータファイルが不正
        AJ_NO_Q_OPTION = -11004, // aj コマンド -Qオプションがない
        AJ_NOT_INTEGER = -11005, // aj コマンド オプションの値が整数ではない
        AJ_QUEUE_FULL = -11006, // aj コマンド 印刷ジョブが登録できないほどキューがいっぱい
        AJ_OVER_PRINT_NUM = -11007, // aj コマンド 印刷ジョブで印刷する数が超過する数
        AJ_ERROR_OCCURED = -11008, // aj コマンド エラーが発生した
        /// <summary>
        /// Each command block ends at its -x999 code for unclassified failures. New specific codes
        /// belong between the block start and that value, e.g. -11009 to -11998 for aj.
        /// </summary>
        AJ_UNKNOWN_ERROR = -11999, // aj コマンド 原因不明のエラー

        CJ_INVALID_OPTION = -12000, // cj コマンド オプションが不正
        CJ_PROCESSING = -12001, // cj コマンド クリーニングが終わる前にプリンタの状態を変更した
        CJ_UNKNOWN_ERROR = -12999, // cj コマンド 原因不明のエラー

        SFP_INVALID_OPTION = -13000, // sfp コマンド オプションが不正
        SFP_NO_P_OPTION = -13001, // sfp コマンド Pオプションがない
        SFP_PRINTER_NOT_FOUND = -13002, // sfp コマンド プリンタが見つからない
        SFP_PRINTER_NOT_CONNECTED = -13003, // sfp コマンド プリンター見つからないもしくは接続されていない
        /// <summary>
        /// The spelling is kept as written. Renaming the member breaks every reference to it by
        /// name.
        /// </summary>
        SFP_GET_STATUS_FAILD = -13004, // sfp コマンド プリンターのステータス取得失敗
        SFP_ALREADY_PROCESSING = -13005, // sfp コマンド 既に処理中
        SFP_IS_ERROR = -13006, // sfp コマンド エラー中のため処理できない
        SFP_UNKNOWN_ERROR = -13999, // sfp コマンド 原因不明のエラー

        PFP_INVALID_OPTION = -14000, // pfp コマンド オプションが不正
        PFP_NOT_PROCESSING = -14001, // pfp コマンド 処理中ではなく一時停止できない
        PFP_UNKNOWN_ERROR = -14999, // pfp コマンド 原因不明のエラー

        DJ_INVALID_OPTION = -15000, // dj コマンド オプションが不正
        DJ_NO_J_OPTION = -15001, // dj コマンド Jオプションがない
        DJ_NO_JOB_ID = -15002, // dj コマンド ジョブIDがない
        DJ_NOT_FOUND = -15003, // dj コマンド ジョブIDに対するジョブが見つからない
        DJ_PROCESSING = -15004, // dj コマンド 印刷中のジョブを削除できない
        DJ_UNKNOWN_ERROR = -15999, // dj コマンド 原因不明のエラー

        GFPS_INVALID_OPTION = -16000, // gfps コマンド オプションが不正
        GFPS_NO_QS_OPTION = -16001, // gfps コマンド QSオプションがない
        GFPS_NO_STATUS_PATH = -16002, // gfps コマンド ステータスファイルパスがない
        GFPS_INVALID_STATUS_PATH = -16003, // gfps コマンド ステータスファイルパスが不正
        GFPS_CANNOT_ACCESS = -16004, // gfps コマンド ファイルにアクセスできない
        GFPS_UNKNOWN_ERROR = -16999, // gfps コマンド 原因不明のエラー

        GJS_INVALID_OPTION = -17000, // gjs コマンド オプションが不正
        GJS_NO_J_OPTION = -17001, // gjs コマンド Jオプションがない
        GJS_NO_JOB_ID = -17002, // gjs コマンド ジョブIDがない
        GJS_NO_JS_OPTION = -17003, // gjs コマンド JSオプションがない
        GJS_NO_STATUS_PATH = -17004, // gjs コマンド ステータスファイルパスがない
        GJS_INVALID_STATUS_PATH = -17005, // gjs コマンド ステータスファイルパスが不正
        GJS_JOB_NOT_FOUND = -17006, // gjs コマンド ジョブが見つからない
        GJS_CANNOT_ACCESS = -17007, // gjs コマンド ファイルにアクセスできない
        GJS_UNKNOWN_ERROR = -17999, // gjs コマンド 原因不明のエラー

        GQ_INVALID_OPTION = -18000, // gq コマンド オプションが不正
        GQ_NO_QL_OPTION = -18001, // gq コマンド QLオプションがない
        GQ_NO_STATUS_PATH = -18002, // gq コマンド ステータスファイルパスがない
        GQ_INVALID_STATUS_PATH = -18003, // gq コマンド ステータスファイルパスが不正
        GQ_CANNOT_ACCESS = -18004, // gq コマンド ファイルにアクセスできない
        GQ_UNKNOWN_ERROR = -18999, // gq コマンド 原因不明のエラー

        GL_INVALID_OPTION = -19000, // gl コマンド オプションが不正
        GL_NO_L_OPTION = -19001, // gl コマンド Lオプションがない
        GL_NO_STATUS_PATH = -19002, // gl コマンド ステータスファイルパスがない
        GL_INVALID_STATUS_PATH = -19003, // gl コマンド ステータスファイルパスが不正
        GL_CANNOT_ACCESS = -19004, // gl コマンド ファイルにアクセスできない
        GL_UNKNOWN_ERROR = -19999, // gl コマンド 原因不明のエラー
    }
#endregion

#region 列挙型：プリンター障害回復レベル
    /// <summary>
    /// プリンタ障害回復レベル
    /// </summary>
    public enum ErrLevel
    {
        /// <summary>
        /// Levels rise with severity from 0 to 3, so comparing with &gt;= or &lt; depends on this
        /// order staying as it is.
        /// </summary>
        NO_ERROR = 0, // 正常動作中にエラーが発生しそのまま回復で
                      // きそうな障害
        PTR_ERROR_RESTART = 1, // NOT READY、WARM UP、ERROR の海の
                               // プロセス(E.P.P.P)動作中の書き出し不良の際に、プロセスを再
                               // 度行えば回復できそうな障害やプロセス再起動で回復できそう
                               // な障害
        PTR_ERROR_NO_RESTART = 2, // ドナージャム、モータ停止急、フィルム排出不良などその
                                  // まま電源 OFF が必要な障害
        APP_ERROR = 3, // アプリケーションである I/F で操作を行った際
                       // に発生した致命的な障害（アプリケーションの操作不良以外の
                       // 障害）
    }
#endregion

#region 列挙型：ジョブステータス
    /// <summary>
    /// ジョブステータス
    /// </summary>
    public enum JobStatus
    {
        /// <summary>
        /// The numbers are assigned explicitly so an integer cast gives the same value even if
        /// members are reordered. Keep existing values when adding states.
        /// </summary>
        Waiting = 0, // 待機中
        Printing = 1, // 印刷中
        Error = 2, // エラー
        Finished = 3, // 印刷完了
        /// <summary>
        /// Deleted comes after Finished. A new state placed in between would change the values that
        /// follow it.
        /// </summary>
        Deleted = 4,  // 削除
    }
#endregion

#region 列挙型：FilmPrint ステータス
    /// <summary>
    /// FilmPrint ステータス
    /// </summary>
    public enum FilmPrintStatus
    {
        /// <summary>
        /// Pause is 0, so a default or uninitialised FilmPrintStatus reads as paused, not as
        /// processing.
        /// </summary>
        Pause = 0, // 一時停止
        Processing = 1, // 処理中
        Error = 2, // エラー
    }
#endregion

#region 画面
    /// <summary>
    /// Main window: lists the jobs, answers the commands RemoteFilmPrint forwards and, while
    /// Processing, prints one copy each timer tick. The handlers run on remoting threads, so
    /// the state is only touched under lockObj.
    /// </summary>
    public class FilmPrintForm : Form
    {
        readonly object lockObj = new object();
        readonly List<Job> jobs = new List<Job>();
        readonly List<string> log = new List<string>();
        FilmPrintStatus status = FilmPrintStatus.Pause;
        string printer;
        bool networkPrinter;
        Error error = new Error(ErrCode.NO_ERROR, ErrLevel.NO_ERROR);
        int lastJobID = 0;

        readonly ListView jobList = new ListView();
        readonly Label statusLine = new Label();
        readonly Timer timer = new Timer();

        public FilmPrintForm(RemoteFilmPrint remObject)
        {
            Text = "FilmPrint";
            Size = new Size(640, 360);
            jobList.View = View.Details;
            jobList.Dock = DockStyle.Fill;
            jobList.Columns.Add("ID", 60);
            jobList.Columns.Add("File", 340);
            jobList.Columns.Add("Copies", 80);
            jobList.Columns.Add("Status", 100);
            statusLine.Dock = DockStyle.Bottom;
            Controls.Add(jobList);
            Controls.Add(statusLine);

            remObject.OnAddJob += AddJob;
            remObject.OnClearJob += () => Received("ClearJob", ClearJob);
            remObject.OnDeleteJob += jobID => Received("DeleteJob " + jobID, () => DeleteJob(jobID));
            remObject.OnStartFilmPrint += printer => Received("StartFilmPrint " + printer, () => StartFilmPrint(printer));
            remObject.OnPauseFilmPrint += () => Received("PauseFilmPrint", PauseFilmPrint);
            remObject.OnGetFilmPrintStatus += filename => Received("GetFilmPrintStatus " + filename,
                () => WriteFile(filename, ErrCode.GFPS_CANNOT_ACCESS, $"{(int)status},{(int)error.code},{(int)error.level}"));
            remObject.OnGetJobStatus += (jobID, filename) => Received("GetJobStatus " + jobID + " " + filename, () => GetJobStatus(jobID, filename));
            remObject.OnGetQueue += filename => Received("GetQueue " + filename,
                () => WriteFile(filename, ErrCode.GQ_CANNOT_ACCESS, jobs.Select(job =>
                    $"{job.jobID},{job.fileName},{job.printNum},{job.complatedNum},{(int)job.GetJobStatus()}").ToArray()));
            remObject.OnGetLog += filename => Received("GetLog " + filename, () => WriteFile(filename, ErrCode.GL_CANNOT_ACCESS, log.ToArray()));

            timer.Interval = 500;
            timer.Tick += (sender, e) => OnTick();
            timer.Start();
        }
        /// <summary>
        /// Runs a command under the lock and logs it with its result.
        /// </summary>
        int Received(string command, Func<ErrCode> handler)
        {
            lock (lockObj)
            {
                ErrCode ret = handler();
                Log(command + " : " + (int)ret);
                return (int)ret;
            }
        }
        void Log(string text)
        {
            log.Add(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + text);
        }
        ErrCode WriteFile(string filename, ErrCode cannotAccess, params string[] lines)
        {
            try
            {
                File.WriteAllLines(filename, lines);
            }
            catch
            {
                return cannotAccess;
            }
            return ErrCode.NO_ERROR;
        }
        Job FindJob(string jobID)
        {
            return jobs.FirstOrDefault(job => job.jobID == jobID);
        }
        int AddJob(string filePath, uint num, ref string jobID)
        {
            string newID = jobID;
            int ret = Received("AddJob " + filePath + " " + num, () =>
            {
                if (!File.Exists(filePath))
                    return ErrCode.AJ_PRINT_DATA_NOT_FOUND;
                try
                {
                    using (Image.FromFile(filePath)) { }
                }
                catch
                {
                    return ErrCode.AJ_INVALID_PRINT_DATA;
                }
                newID = (++lastJobID).ToString();
                jobs.Add(new Job(newID, filePath, (int)num));
                return ErrCode.NO_ERROR;
            });
            jobID = newID;
            return ret;
        }
        ErrCode DeleteJob(string jobID)
        {
            Job job = FindJob(jobID);
            if (job == null)
                return ErrCode.DJ_NOT_FOUND;
            if (job.GetJobStatus() == JobStatus.Printing)
                return ErrCode.DJ_PROCESSING;
            job.SetJobStatus(JobStatus.Deleted);
            return ErrCode.NO_ERROR;
        }
        ErrCode ClearJob()
        {
            if (status == FilmPrintStatus.Processing)
                return ErrCode.CJ_PROCESSING;
            jobs.Clear();
            return ErrCode.NO_ERROR;
        }
        ErrCode StartFilmPrint(string printer)
        {
            if (status == FilmPrintStatus.Processing)
                return ErrCode.SFP_ALREADY_PROCESSING;
            if (error.level >= ErrLevel.PTR_ERROR_NO_RESTART)
                return ErrCode.SFP_IS_ERROR;
            bool network = false;
            if (printer == Common.VIRTUAL_PRINTER || PrinterSettings.InstalledPrinters.Cast<string>().Contains(printer))
            {
            }
            else if (IPAddress.TryParse(printer, out IPAddress address) && address.AddressFamily == AddressFamily.InterNetwork)
            {
                network = true;
                try
                {
                    using (new TcpClient(printer, Common.RAW_PRINT_PORT)) { }
                }
                catch (SocketException)
                {
                    return ErrCode.SFP_PRINTER_NOT_CONNECTED;
                }
            }
            else
                return ErrCode.SFP_PRINTER_NOT_FOUND;
            this.printer = printer;
            networkPrinter = network;
            error = new Error(ErrCode.NO_ERROR, ErrLevel.NO_ERROR);
            foreach (Job job in jobs.Where(job => job.GetJobStatus() == JobStatus.Error))
                job.SetJobStatus(JobStatus.Waiting);
            status = FilmPrintStatus.Processing;
            return ErrCode.NO_ERROR;
        }
        ErrCode PauseFilmPrint()
        {
            if (status != FilmPrintStatus.Processing)
                return ErrCode.PFP_NOT_PROCESSING;
            status = FilmPrintStatus.Pause;
            foreach (Job job in jobs.Where(job => job.GetJobStatus() == JobStatus.Printing))
                job.SetJobStatus(JobStatus.Waiting);
            return ErrCode.NO_ERROR;
        }
        ErrCode GetJobStatus(string jobID, string filename)
        {
            Job job = FindJob(jobID);
            if (job == null)
                return ErrCode.GJS_JOB_NOT_FOUND;
            return WriteFile(filename, ErrCode.GJS_CANNOT_ACCESS,
                $"{(int)job.GetJobStatus()},{job.complatedNum},{job.printNum}");
        }
        void OnTick()
        {
            lock (lockObj)
            {
                if (status == FilmPrintStatus.Processing)
                    PrintNextCopy();
                jobList.BeginUpdate();
                jobList.Items.Clear();
                foreach (Job job in jobs)
                    jobList.Items.Add(new ListViewItem(new[] {
                        job.jobID, job.fileName, job.complatedNum + "/" + job.printNum, job.GetJobStatus().ToString() }));
                jobList.EndUpdate();
                statusLine.Text = $"{status}    Printer: {printer}    Error: {error.code}";
            }
        }
        void PrintNextCopy()
        {
            Job job = jobs.FirstOrDefault(j => j.GetJobStatus() == JobStatus.Waiting || j.GetJobStatus() == JobStatus.Printing);
            if (job == null)
                return;
            job.SetJobStatus(JobStatus.Printing);
            job.IncrementCompNum();
            ErrCode ret = PrintCopy(job.fileName);
            if (ret != ErrCode.NO_ERROR)
            {
                job.DecrementCompNum();
                job.SetJobStatus(JobStatus.Error);
                status = FilmPrintStatus.Error;
                error = new Error(ret, ErrLevel.PTR_ERROR_RESTART);
                Log($"Job {job.jobID} failed : {(int)ret}");
                return;
            }
            Log($"Job {job.jobID} copy {job.complatedNum}/{job.printNum} printed");
            if (job.Complated())
            {
                job.SetJobStatus(JobStatus.Finished);
                Log($"Job {job.jobID} finished");
            }
        }
        /// <summary>
        /// Prints one copy of the file on the selected printer; the virtual printer takes it as
        /// printed once the file is read.
        /// </summary>
        ErrCode PrintCopy(string fileName)
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(fileName);
            }
            catch
            {
                return ErrCode.PRINT_DATA_READ_FAILED;
            }
            if (printer == Common.VIRTUAL_PRINTER)
                return ErrCode.NO_ERROR;
            if (networkPrinter)
                return SendToNetworkPrinter(data);
            try
            {
                PrintImage(data);
            }
            catch
            {
                return ErrCode.PRINT_DATA_SEND_FAILED;
            }
            return ErrCode.NO_ERROR;
        }
        /// <summary>
        /// Raw printing: the file's bytes over one connection a copy.
        /// </summary>
        ErrCode SendToNetworkPrinter(byte[] data)
        {
            TcpClient client;
            try
            {
                client = new TcpClient(printer, Common.RAW_PRINT_PORT);
            }
            catch (SocketException)
            {
                return ErrCode.CONNECTION_FAILED;
            }
            try
            {
                using (client)
                    client.GetStream().Write(data, 0, data.Length);
            }
            catch
            {
                return ErrCode.PRINT_DATA_SEND_FAILED;
            }
            return ErrCode.NO_ERROR;
        }
        /// <summary>
        /// Draws the image on the installed printer, fitted to the page's margins with its aspect
        /// kept, with no progress dialog.
        /// </summary>
        void PrintImage(byte[] data)
        {
            using (Image image = Image.FromStream(new MemoryStream(data)))
            using (PrintDocument document = new PrintDocument())
            {
                document.PrinterSettings.PrinterName = printer;
                document.PrintController = new StandardPrintController();
                document.PrintPage += (sender, e) =>
                {
                    Rectangle bounds = e.MarginBounds;
                    float scale = Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height);
                    e.Graphics.DrawImage(image, bounds.X, bounds.Y, image.Width * scale, image.Height * scale);
                };
                document.Print();
            }
        }
    }
#endregion
}
