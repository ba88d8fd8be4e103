/*
 * Helpers that the command layer uses to validate and convert option strings: booleans, integers,
 * times, points, file paths, printer names and IPv4 hosts. Most string checks reject null or
 * empty, and most To* converters return 0 or null for those inputs instead of throwing. The
 * geometry helpers rotate a rectangle's corners about its center and take bounding boxes of point
 * sets.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Net;

namespace FilmPrintCMD
{
    public static class ValueExtensions
    {
        /// <summary>
        /// Array.IndexOf uses default equality, so string matching is exact and case-sensitive.
        /// </summary>
        public static bool BelongTo(this string value, params string[] array)
        {
            return Array.IndexOf(array, value) >= 0;
        }
        public static bool BelongTo(this byte value, params byte[] array)
        {
            return Array.IndexOf(array, value) >= 0;
        }
    }
    public static class StringExtensions
    {
        public static bool IsNull(this string str)
        {
            return str == null;
        }
        public static bool IsEmpty(this string str)
        {
            return str == string.Empty;
        }
        public static bool IsNullOrEmpty(this string str)
        {
            return str == null || str == string.Empty;
        }
        public static bool IsExist(this string str)
        {
            return str != null;
        }
        /// <summary>
        /// Null counts as a boolean and so does the empty string. With ToBoolean, a switch given
        /// without a value reads as true and an absent one reads as false.
        /// </summary>
        public static bool IsBoolean(this string str)
        {
            if (str.IsNull())
                return true;
            return str.BelongTo("1", "0", "yes", "no", "true", "false", string.Empty);
        }
        public static bool ToBoolean(this string str)
        {
            if (str.IsNull())
                return false;
            return str.BelongTo("1", "yes", "true", string.Empty);
        }
        /// <summary>
        /// Accepts anything int.TryParse does, including a leading sign, so "-1" passes and callers
        /// must check the range themselves.
        /// </summary>
        public static bool IsInteger(this string str)
        {
            if (str.IsNullOrEmpty())
                return false;
            return int.TryParse(str, out _);
        }
        /// <summary>
        /// IsInteger(str, 3) is true for "042" but false for "42"; a sign counts toward the length.
        /// </summary>
        public static bool IsInteger(this string str, int digit)
        {
            return str.IsInteger() && str.Length == digit;
        }
        public static int ToInteger(this string str)
        {
            if (str.IsNullOrEmpty())
                return 0;
            return int.Parse(str);
        }
        /// <summary>
        /// Out-of-range spans give 0. For example, "123456" with (2,3) parses "345", while (5,3)
        /// returns 0 because 5+3 exceeds the length of 6.
        /// </summary>
        public static int ToInteger(this string str, int pos, int length)
        {
            if (str.IsNullOrEmpty())
                return 0;
            if (pos < 0 || length <= 0 || str.Length < pos + length)
                return 0;
            return str.Substring(pos, length).ToInteger();
        }
        public static bool IsPoint(this string str)
        {
            return str.ToPoint() != null;
        }
        /// <summary>
        /// The string needs exactly one comma: "10,20" gives (10,20), while "10" or "1,2,3" give
        /// null.
        /// </summary>
        public static Point? ToPoint(this string str)
        {
            string[] AXY = str.Split(',');
            if (AXY.Length != 2)
                return null;
            if(int.TryParse(AXY[0], out int x) && int.TryParse(AXY[1], out int y))
            {
                return new Point(x, y);
            }
            return null;
        }
        /// <summary>
        /// Accepts day/month/four-digit-year, optionally followed by a 24-hour time, parsed with
        /// the invariant culture.
        /// </summary>
        public static bool IsTime(this string str)
        {
            if (str.IsNullOrEmpty())
                return false;
            string[] Formats = { "d/M/yyyy", "d/M/yyyy H:m:s" };
            return DateTime.TryParseExact(
                str,
                Formats,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces,
                out _);
        }
        /// <summary>
        /// The parsed value has Unspecified kind, so ToUniversalTime treats it as local time before
        /// subtracting the base. The cast drops fractional seconds. A string that IsTime rejects
        /// makes ParseExact throw.
        /// </summary>
        public static long ToUnixTime(this string str)
        {
            if (str.IsNullOrEmpty())
                return 0;
            DateTime Base = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            string[] Formats = { "d/M/yyyy", "d/M/yyyy H:m:s" };
            return (long)(DateTime.ParseExact(
                str, 
                Formats,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces)
                .ToUniversalTime() - Base).TotalSeconds;
        }
        /// <summary>
        /// Works the same way as ToUnixTime, but counts from the later Base constant instead of the
        /// Unix epoch.
        /// </summary>
        public static long ToGTTime(this string str)
        {
            if (str.IsNullOrEmpty())
                return 0;
            DateTime Base = new DateTime(2000, 1, 1, 0, 0, 0, 0);
            string[] Formats = { "d/M/yyyy", "d/M/yyyy H:m:s" };
            return (long)(DateTime.ParseExact(
                str,
                Formats,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces)
                .ToUniversalTime() - Base).TotalSeconds;
        }
        public static bool IsFileExist(this string str)
        {
            if (str.IsNullOrEmpty())
                return false;
            return System.IO.File.Exists(str);
        }
        /// <summary>
        /// GetExtension includes the dot and the match is case-sensitive, so ary needs entries such
        /// as ".txt"; a name without an extension yields "".
        /// </summary>
        public static bool IsFileExist(this string str, params string[] ary)
        {
            return str.IsFileExist() && System.IO.Path.GetExtension(str).BelongTo(ary);
        }
        public static bool IsFilePath(this string str)
        {
            return str.ToFilePath() != null;
        }
        public static bool IsFilePath(this string str, params string[] ary)
        {
            return str.IsFilePath() && System.IO.Path.GetExtension(str).BelongTo(ary);
        }
        /// <summary>
        /// GetFullPath resolves a relative path against the current directory and need not touch
        /// the file system. Any exception for a malformed path becomes null.
        /// </summary>
        public static string ToFilePath(this string str)
        {
            if (str.IsNullOrEmpty())
                return null;
            try
            {
                return System.IO.Path.GetFullPath(str);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// The empty string passes here, but null fails because IsEmpty and IsFilePath both reject
        /// it.
        /// </summary>
        public static bool IsEmptyOrFilePath(this string str)
        {
            return str.IsEmpty() || str.IsFilePath();
        }
        public static string ToEmptyOrFilePath(this string str)
        {
            if (str.IsEmpty())
                return string.Empty;
            return str.ToFilePath();
        }
        /// <summary>
        /// Compares against the names of printers installed on this machine, case-sensitively.
        /// </summary>
        public static bool IsPrinter(this string str)
        {
            if (str.IsNullOrEmpty())
                return false;
            return str.BelongTo(PrinterSettings.InstalledPrinters.OfType<string>().ToArray());
        }
        /// <summary>
        /// An IPv6 literal parses successfully but is rejected; only IPv4 passes.
        /// </summary>
        public static bool IsIPAddress(this string str)
        {
            if (str.IsNullOrEmpty())
                return false;
            if (!IPAddress.TryParse(str, out IPAddress ipAddress))
                return false;
            return ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;
        }
        /// <summary>
        /// Performs a DNS lookup, which can block. Returns true if any resolved address is IPv4,
        /// and lookup failures are swallowed as false.
        /// </summary>
        public static bool IsHostName(this string str)
        {
            if (str.IsNullOrEmpty())
                return false;
            try
            {
                foreach(IPAddress ipAddress in Dns.GetHostEntry(str).AddressList)
                {
                    if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Returns the first IPv4 address in the order DNS gives them, or null.
        /// </summary>
        public static string ToIPAddress(this string str)
        {
            if (str.IsNullOrEmpty())
                return null;
            try
            {
                foreach (IPAddress ipAddress in Dns.GetHostEntry(str).AddressList)
                {
                    if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        return ipAddress.ToString();
                }
            }
            catch { }
            return null;
        }
    }
    public static class PointsExtensions
    {
        /// <summary>
        /// Moves the corners so the center sits at the origin, rotates them by angle in radians,
        /// then moves them back. The result keeps the corner order of Points.
        /// </summary>
        public static PointF[] RotatesAtCenter(this RectangleF rect, double angle)
        {
            PointF c = rect.Center();
            return rect.Points()
                .Offsets(-c.X, -c.Y)
                .Rotates(angle)
                .Offsets(c.X, c.Y);
        }
        public static PointF Center(this RectangleF rect)
        {
            return new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        /// <summary>
        /// The order is top-left, top-right, bottom-left, bottom-right, which is not a walk around
        /// the edge.
        /// </summary>
        public static PointF[] Points(this RectangleF rect)
        {
            return new PointF[4]
            {
                new PointF(rect.Left, rect.Top),
                new PointF(rect.Right, rect.Top),
                new PointF(rect.Left, rect.Bottom),
                new PointF(rect.Right, rect.Bottom),
            };
        }
        /// <summary>
        /// Rounds away from zero: 1.2 becomes 2 and -1.2 becomes -2.
        /// </summary>
        static int Spread(this float num)
        {
            return num < 0 ? (int)Math.Floor(num) : (int)Math.Ceiling(num);
        }
        static int Spread(this double num)
        {
            return num < 0 ? (int)Math.Floor(num) : (int)Math.Ceiling(num);
        }
        /// <summary>
        /// Gives the smallest integer rectangle containing rect. For example, X 1.5 with width 2
        /// (right edge 3.5) becomes X 1, right edge 4, width 3.
        /// </summary>
        public static Rectangle Spread(this RectangleF rect)
        {
            int x1 = (int)Math.Floor(rect.Left);
            int x2 = (int)Math.Ceiling(rect.Right);
            int y1 = (int)Math.Floor(rect.Top);
            int y2 = (int)Math.Ceiling(rect.Bottom);
            return new Rectangle(x1, y1, (x2-x1), (y2-y1));
        }
        /// <summary>
        /// Returns the axis-aligned bounding box of the points. An empty array throws, because Min
        /// has no element to return.
        /// </summary>
        public static RectangleF RectangeF(this PointF[] pts)
        {
            float x1 = pts.Select(pt => pt.X).Min();
            float x2 = pts.Select(pt => pt.X).Max();
            float y1 = pts.Select(pt => pt.Y).Min();
            float y2 = pts.Select(pt => pt.Y).Max();
            return new RectangleF(x1, y1, (x2 - x1), (y2 - y1));
        }
        public static PointF[] Offsets(this PointF[] pts, float cx, float cy)
        {
            return pts.Select(p => new PointF(p.X + cx, p.Y + cy)).ToArray();
        }
        /// <summary>
        /// Applies the standard rotation formula, so (1,0) rotated by π/2 becomes (0,1). This turns
        /// counterclockwise with y up, which looks clockwise in screen coordinates where y points
        /// down.
        /// </summary>
        public static PointF[] Rotates(this PointF[] pts, double angle)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            return pts.Select(p=>new PointF(
                p.X*cos - p.Y*sin,
                p.X*sin + p.Y*cos
                )).ToArray();
        }
    }
}
