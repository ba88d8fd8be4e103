namespace FilmPrint
{
    public class Common
    {
        public const int SW_RESTORE = 9;
        /// <summary>
        /// Compared exactly and case-sensitively with the /P value.
        /// </summary>
        public static readonly string VIRTUAL_PRINTER = "virtual printer";
    }
}
