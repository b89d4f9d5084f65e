/*
 * Hands every caller the single StandardErrorLogger created with the class.
 */
namespace Log
{
    public static class LogManager
    {
        private static readonly ILogger mLogger = new StandardErrorLogger();

        public static ILogger GetLogger()
        {
            return mLogger;
        }
    }
}
