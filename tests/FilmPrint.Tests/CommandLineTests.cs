/*
 * Checks FilmPrintCMD on its own, with no FilmPrint process running: the exit codes it gives for
 * bad switches, and the rounding of the Spread extension.
 */
using System.Drawing;
using System.IO;
using FilmPrintCMD;
using Xunit;
using static FilmPrint.Tests.Programs;

namespace FilmPrint.Tests
{
    public class CommandLineTests
    {
        public CommandLineTests()
        {
            // AddJob rows that name exists.png need the file to be there to get past the check
            // that -11002 tests, and an empty file is enough for these rows.
            File.WriteAllText(Path.Combine(Dir, "exists.png"), "");
        }

        [Theory]
        [InlineData(0)]
        [InlineData(-10001, "/A", "exists.png")]
        [InlineData(-10002, "Bogus")]
        [InlineData(-11000, "AddJob", "/A", "exists.png", "/Q", "1", "/X")]
        [InlineData(-11001, "AddJob", "/Q", "1")]
        [InlineData(-11002, "AddJob", "/A", "missing.png", "/Q", "1")]
        [InlineData(-11004, "AddJob", "/A", "exists.png")]
        [InlineData(-11005, "AddJob", "/A", "exists.png", "/Q", "x")]
        [InlineData(-11005, "AddJob", "/A", "exists.png", "/Q", " -1")]
        [InlineData(-12000, "ClearJob", "/J", "1")]
        [InlineData(-13001, "StartFilmPrint")]
        [InlineData(-15001, "DeleteJob")]
        [InlineData(-15002, "DeleteJob", "/J")]
        [InlineData(-16002, "GetFilmPrintStatus", "/QS")]
        [InlineData(-17002, "GetJobStatus", "/J", "/JS", "s.txt")]
        [InlineData(-17003, "GetJobStatus", "/J", "1")]
        [InlineData(-18001, "GetQueue")]
        [InlineData(-18002, "GetQueue", "/QL")]
        [InlineData(-19001, "GetLog")]
        public void SwitchRules(int expected, params string[] args)
        {
            // A shell sees only the low byte of an exit code, so each expected ErrCode is masked
            // first; for example, -10001 becomes 239.
            Assert.Equal(Code((ErrCode)expected), Cmd(args).code);
        }

        [Fact]
        public void CommandWithoutFilmPrintIsAppNotLaunch()
        {
            var (code, output) = Cmd("GetQueue", "/QL", "q.txt");
            Assert.Equal(Code(ErrCode.APP_NOT_LAUNCH), code);
            Assert.Equal("", output);
        }

        [Fact]
        public void SpreadGrowsToWholePixels()
        {
            // The expected rectangles floor the left and top edges and ceil the right and bottom
            // edges: 0.5..2.5 becomes 0..3, and -2.5..-0.5 becomes -3..0, both with width 3.
            Assert.Equal(new Rectangle(0, 0, 3, 3), new RectangleF(0.5f, 0.5f, 2f, 2f).Spread());
            Assert.Equal(new Rectangle(-3, -3, 3, 3), new RectangleF(-2.5f, -2.5f, 2f, 2f).Spread());
        }
    }
}
