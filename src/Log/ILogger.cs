/*
 * Defines three logging levels, each taking any object as its message.
 */
namespace Log
{
    public interface ILogger
    {
        void Info(object _message);
        void Warn(object _message);
        void Error(object _message);
    }
}
