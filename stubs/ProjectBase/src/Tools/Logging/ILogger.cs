// Stand-in for the outside ProjectBase framework's logging contract: only the members this
// project calls.
using System;

namespace ProjectBase.Tools.Logging
{
    public interface ILogger
    {
        void LogInfo(string message);
        void LogError(string message);
        void LogError(Exception exception);
        void LogFatal(string message);
    }
}
