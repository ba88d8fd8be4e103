using System;

namespace FilmPrint
{
    public class Common
    {
        public const int SW_RESTORE = 9;
        /// <summary>
        /// Compared exactly and case-sensitively with the /P value.
        /// </summary>
        public static readonly string VIRTUAL_PRINTER = "virtual printer";
        /// <summary>
        /// Raw printing port of a network film printer.
        /// </summary>
        public const int RAW_PRINT_PORT = 9100;
        /// <summary>
        /// Mono's IPC channel is not securable and its named mutexes are not seen by other
        /// processes.
        /// </summary>
        public static readonly bool IS_MONO = Type.GetType("Mono.Runtime") != null;
    }
}
