/*
 * Drives a live FilmPrint through FilmPrintCMD, starting a new process for each test and killing
 * it in Dispose, so each test's first job gets ID 1. Read, JobStatus and AddJob each run one
 * command and assert that it exits with 0. WaitFor repeats a query until it returns the expected
 * text, because printing runs in the background. The network tests play the printer with a
 * TcpListener on loopback.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static FilmPrint.Tests.Programs;

namespace FilmPrint.Tests
{
    /// <summary>
    /// Each test starts its own FilmPrint (under xvfb-run) and ends it by its process id.
    /// </summary>
    public class FilmPrintTests : IDisposable
    {
        readonly Process filmPrint;

        public FilmPrintTests()
        {
            // The file is a real 4x3 image, so AddJob accepts it; AddJob rejects data that is not
            // an image.
            using (var bitmap = new Bitmap(4, 3))
                bitmap.Save(Path.Combine(Dir, "film.png"), ImageFormat.Png);
            filmPrint = Start("FilmPrint.exe");
            // Polls up to 100 times, 200 ms apart, until FilmPrint answers. If it never answers,
            // the constructor still returns and the test's first command fails.
            for (int i = 0; i < 100 && Cmd("GetFilmPrintStatus", "/QS", "status.txt").code != 0; i++)
                Thread.Sleep(200);
        }
        public void Dispose()
        {
            filmPrint.Kill();
            filmPrint.WaitForExit();
        }

        public static string Read(string command, string option)
        {
            string file = Path.Combine(Dir, command + ".txt");
            // Deleting the file first means a file left by an earlier call cannot pass for this
            // call's output.
            File.Delete(file);
            Assert.Equal(0, Cmd(command, option, command + ".txt").code);
            return File.ReadAllText(file).Trim();
        }
        public static string JobStatus(string jobID)
        {
            Assert.Equal(0, Cmd("GetJobStatus", "/J", jobID, "/JS", "job.txt").code);
            return File.ReadAllText(Path.Combine(Dir, "job.txt")).Trim();
        }
        public static string AddJob(string file, int copies)
        {
            var (code, output) = Cmd("AddJob", "/A", file, "/Q", copies.ToString());
            Assert.Equal(0, code);
            return output;
        }
        public static string WaitFor(Func<string> read, string expected)
        {
            string value = read();
            // Makes up to 50 more reads, about 10 s in all. It returns the last value even when it
            // never matches, so the caller's Assert.Equal reports what was actually seen.
            for (int i = 0; i < 50 && value != expected; i++, value = read())
                Thread.Sleep(200);
            return value;
        }

        [Fact]
        public void AddJobPrintsItsID()
        {
            // IDs count up from 1 in a new FilmPrint, and the status of job 1 ends with its 2
            // copies.
            Assert.Equal("1", AddJob("film.png", 2));
            Assert.Equal("2", AddJob("film.png", 1));
            Assert.Equal("0,0,2", JobStatus("1"));
        }

        [Fact]
        public void AddJobRejectsWhatIsNoImage()
        {
            File.WriteAllText(Path.Combine(Dir, "film.txt"), "not an image");
            Assert.Equal(Code(ErrCode.AJ_INVALID_PRINT_DATA), Cmd("AddJob", "/A", "film.txt", "/Q", "1").code);
        }

        [Fact]
        public void StartFilmPrintPrintsTheJobs()
        {
            AddJob("film.png", 2);
            AddJob("film.png", 1);
            Assert.Equal(0, Cmd("StartFilmPrint", "/P", "virtual printer").code);
            Assert.Equal(Code(ErrCode.SFP_ALREADY_PROCESSING), Cmd("StartFilmPrint", "/P", "virtual printer").code);
            // Job 2 was added last, and once it reads 3,1,1, job 1 must already read 3,2,2, so
            // jobs run in the order they were added.
            Assert.Equal("3,1,1", WaitFor(() => JobStatus("2"), "3,1,1"));
            Assert.Equal("3,2,2", JobStatus("1"));
            Assert.Equal("1,0,0", Read("GetFilmPrintStatus", "/QS"));
        }

        [Fact]
        public void WhileProcessingTheQueueStays()
        {
            // 1000 copies keep the job busy long enough for the refusals below to be checked while
            // it is still processing.
            AddJob("film.png", 1000);
            Assert.Equal("0,0,0", Read("GetFilmPrintStatus", "/QS"));
            Assert.Equal(0, Cmd("StartFilmPrint", "/P", "virtual printer").code);
            Assert.Equal(Code(ErrCode.CJ_PROCESSING), Cmd("ClearJob").code);
            WaitFor(() => JobStatus("1").Split(',')[0], "1");
            Assert.Equal(Code(ErrCode.DJ_PROCESSING), Cmd("DeleteJob", "/J", "1").code);

            Assert.Equal(0, Cmd("PauseFilmPrint").code);
            Assert.Equal(Code(ErrCode.PFP_NOT_PROCESSING), Cmd("PauseFilmPrint").code);
            string paused = JobStatus("1");
            Assert.StartsWith("0,", paused);
            Thread.Sleep(1500);
            Assert.Equal(paused, JobStatus("1"));

            Assert.Equal(0, Cmd("ClearJob").code);
            Assert.Equal("", Read("GetQueue", "/QL"));
        }

        [Fact]
        public void DeleteJobMarksItDeleted()
        {
            AddJob("film.png", 1);
            Assert.Equal(0, Cmd("DeleteJob", "/J", "1").code);
            Assert.Equal(Code(ErrCode.DJ_NOT_FOUND), Cmd("DeleteJob", "/J", "2").code);
            Assert.Equal(0, Cmd("StartFilmPrint", "/P", "virtual printer").code);
            Thread.Sleep(1500);
            // The deleted job stays in the queue list, with its full path under Dir, instead of
            // being removed.
            Assert.Equal($"1,{Path.Combine(Dir, "film.png")},1,0,4", Read("GetQueue", "/QL"));
        }

        [Fact]
        public void ACopyThatFailsStopsFilmPrintUntilStartedAgain()
        {
            File.Copy(Path.Combine(Dir, "film.png"), Path.Combine(Dir, "gone.png"), true);
            AddJob("gone.png", 1);
            // The file is moved away after AddJob has accepted it, so the copy fails at print
            // time.
            File.Move(Path.Combine(Dir, "gone.png"), Path.Combine(Dir, "away.png"));
            Assert.Equal(0, Cmd("StartFilmPrint", "/P", "virtual printer").code);
            // The failure stops FilmPrint with status 2,-10109,1 and leaves the job at 2,0,1 until
            // StartFilmPrint is called again.
            Assert.Equal("2,-10109,1", WaitFor(() => Read("GetFilmPrintStatus", "/QS"), "2,-10109,1"));
            Assert.Equal("2,0,1", JobStatus("1"));

            File.Move(Path.Combine(Dir, "away.png"), Path.Combine(Dir, "gone.png"));
            Assert.Equal(0, Cmd("StartFilmPrint", "/P", "virtual printer").code);
            Assert.Equal("3,1,1", WaitFor(() => JobStatus("1"), "3,1,1"));
        }

        [Fact]
        public void GetLogWritesEachCommandAndCopy()
        {
            AddJob("film.png", 1);
            Cmd("StartFilmPrint", "/P", "virtual printer");
            WaitFor(() => JobStatus("1"), "3,1,1");
            string[] lines = Read("GetLog", "/L").Split('\n');
            // Each log line starts with a yyyy/MM/dd HH:mm:ss time stamp followed by text, and a
            // command's line ends with its result code.
            Assert.All(lines, line => Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d \S", line));
            Assert.Contains(lines, line => line.Contains("AddJob") && line.EndsWith(" : 0"));
            Assert.Contains(lines, line => line.Contains("Job 1 copy 1/1 printed"));
            Assert.Contains(lines, line => line.Contains("Job 1 finished"));
        }

        /// <summary>
        /// The bytes of each of the next count connections, as a network film printer gets them.
        /// </summary>
        static Task<byte[][]> Receive(TcpListener printer, int count)
        {
            // AcceptTcpClient blocks, so the connections are taken one after another on a pool
            // thread while the test drives FilmPrint.
            return Task.Run(() => Enumerable.Range(0, count).Select(i =>
            {
                using (TcpClient client = printer.AcceptTcpClient())
                using (var data = new MemoryStream())
                {
                    // CopyTo reads until FilmPrint closes its side, so each array holds exactly
                    // what one connection sent.
                    client.GetStream().CopyTo(data);
                    return data.ToArray();
                }
            }).ToArray());
        }

        [Fact]
        public async Task NetworkPrinterGetsEachCopy()
        {
            // The listener must be up before StartFilmPrint runs, because StartFilmPrint is
            // refused with SFP_PRINTER_NOT_CONNECTED when nothing listens on this port.
            var printer = new TcpListener(IPAddress.Loopback, Common.RAW_PRINT_PORT);
            printer.Start();
            try
            {
                Task<byte[][]> received = Receive(printer, 3);
                AddJob("film.png", 2);
                Assert.Equal(0, Cmd("StartFilmPrint", "/P", "127.0.0.1").code);
                Assert.Equal("3,2,2", WaitFor(() => JobStatus("1"), "3,2,2"));
                // Limits the wait to 10 s; without this limit, a connection that never comes would
                // hang the test in AcceptTcpClient.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));
                byte[] film = File.ReadAllBytes(Path.Combine(Dir, "film.png"));
                // The test waits for three connections for two copies. Dropping the empty ones
                // leaves exactly two, each matching the PNG file byte for byte.
                Assert.Equal(new[] { film, film }, (await received).Where(data => data.Length > 0));
            }
            finally
            {
                printer.Stop();
            }
        }

        [Fact]
        public void NetworkPrinterThatGoesAwayTurnsToError()
        {
            var printer = new TcpListener(IPAddress.Loopback, Common.RAW_PRINT_PORT);
            printer.Start();
            Assert.Equal(0, Cmd("StartFilmPrint", "/P", "127.0.0.1").code);
            printer.Stop();
            AddJob("film.png", 1);
            // The lost printer shows as status 2,-10108,1, and the job is left at 2,0,1.
            Assert.Equal("2,-10108,1", WaitFor(() => Read("GetFilmPrintStatus", "/QS"), "2,-10108,1"));
            Assert.Equal("2,0,1", JobStatus("1"));
            Assert.Equal(Code(ErrCode.SFP_PRINTER_NOT_CONNECTED), Cmd("StartFilmPrint", "/P", "127.0.0.1").code);

            printer.Start();
            try
            {
                // This task is not awaited; it only keeps accepting, so the connections FilmPrint
                // opens after this restart get read.
                Receive(printer, 2);
                Assert.Equal(0, Cmd("StartFilmPrint", "/P", "127.0.0.1").code);
                Assert.Equal("3,1,1", WaitFor(() => JobStatus("1"), "3,1,1"));
            }
            finally
            {
                printer.Stop();
            }
        }
    }
}
