using System;
using log4net;

namespace Logger
{
    /// <summary>
    /// Logs the writer's errors through log4net, under the class and method that report them.
    /// </summary>
    public class ExceptionLogger
    {
        private readonly ILog m_objLog;

        /// <summary>
        /// p_strLoggerName names the log4net logger; empty gives "ExceptionLogger".
        /// </summary>
        public ExceptionLogger(string p_strLoggerName)
        {
            m_objLog = LogManager.GetLogger(String.IsNullOrEmpty(p_strLoggerName) ? "ExceptionLogger" : p_strLoggerName);
        }

        public void LogError(string p_strClassName, string p_strMethodName, Exception p_objException)
        {
            m_objLog.Error(p_strClassName + "->" + p_strMethodName + ": " + (p_objException == null ? "" : p_objException.Message), p_objException);
        }

        public void LogError(string p_strClassName, string p_strMethodName, string p_strMessage)
        {
            m_objLog.Error(p_strClassName + "->" + p_strMethodName + ": " + p_strMessage);
        }
    }
}
