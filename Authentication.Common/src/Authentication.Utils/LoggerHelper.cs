using ProjectBase.Tools.Logging;

namespace Authentication.Utils
{
    /// <summary>
    /// The one logger that the service and its data layers share.
    /// </summary>
    public static class LoggerHelper
    {
        public static readonly ILogger Logger = new Logger();
    }
}
