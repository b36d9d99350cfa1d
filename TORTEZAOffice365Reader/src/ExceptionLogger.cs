/*
 * Sends the assembly's error and debug messages to one shared log4net logger. The message text and
 * any exception go out as two separate entries, so either one can be left out.
 */
using System;
using System.Diagnostics;

using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Net.Security;
using System.Net.Mail;

using log4net;

namespace TORTEZA.Office365Reader
{
    class ExceptionLogger
    {
        #region Decalaration

        /// <summary>
        /// One static logger with an empty name, shared by every caller; every entry from the
        /// classes here passes through it.
        /// </summary>
        public static ILog m_objLogFile = LogManager.GetLogger("");

        #endregion

        #region Public Methods

        #region Log Error

        /// <summary>
        /// Log Error Time Wise
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void logError(string message, Exception ex = null)
        {
            if (string.IsNullOrEmpty(message) == false)
                m_objLogFile.Error(message);

            // The exception is logged with an empty message, so its details and stack trace form
            // their own entry; a call with only a message writes one entry.
            if (ex != null)
                m_objLogFile.Error("", ex);
        }

        /// <summary>
        /// Log Debug Time Wise
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void logDebug(string message, Exception ex)
        {
            if (string.IsNullOrEmpty(message) == false)
                m_objLogFile.Debug(message);

            if (ex != null)
                m_objLogFile.Debug("", ex);
        }

        #endregion
        #endregion
    }
}
