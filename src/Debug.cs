namespace DivisionEngine
{
    using System;

    /// <summary>
    /// Engine log. Each call writes one line to the console, prefixed with its level.
    /// </summary>
    public static class Debug
    {
        public static void Info(string message)
        {
            Console.WriteLine("[Info] " + message);
        }

        public static void Warning(string message)
        {
            Console.WriteLine("[Warning] " + message);
        }

        public static void Error(string message, Exception exception)
        {
            Console.WriteLine("[Error] " + message + " " + exception);
        }
    }
}
