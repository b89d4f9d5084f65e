using System;

namespace Log
{
    /// <summary>
    /// Writes each message to standard error with its level.
    /// </summary>
    public class StandardErrorLogger : ILogger
    {
        public void Info(object _message) => Write("INFO", _message);
        public void Warn(object _message) => Write("WARN", _message);
        public void Error(object _message) => Write("ERROR", _message);

        private void Write(string _level, object _message)
        {
            Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss} {_level} {_message}");
        }
    }
}
