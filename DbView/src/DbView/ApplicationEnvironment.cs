/*
 * Static folder and file names shared program-wide; Program.InitialiseEnvironment fills them at
 * startup, and until then each one reads null.
 */
namespace DbView
{
    static class ApplicationEnvironment
    {
        public static string DataFolder { get; set; }

        public static string ConfigFileName { get; set; }

        public static string TemplateFileName { get; set; }

        public static string ProgramFolder { get; set; }

        public static string ProgramName { get; set; }

        public static string DocumentFolder { get; set; }
    }
}
