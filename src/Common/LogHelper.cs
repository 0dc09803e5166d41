using log4net;

namespace BackItUp.NLogger
{
    /// <summary>
    /// The library's loggers; the program that hosts the library configures log4net.
    /// </summary>
    public static class LogHelper
    {
        public static readonly ILog OnlineLogger = LogManager.GetLogger("OnlineService");

        public static readonly ILog UILogger = LogManager.GetLogger("UI");
    }
}
