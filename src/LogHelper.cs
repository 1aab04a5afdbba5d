/*
 * Writes log lines to standard error, each with the time and the level.
 */
using System;

namespace ElmeZa.UI.Helpers
{
    public static class LogHelper
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [ERROR] {message}");
        }
    }
}
