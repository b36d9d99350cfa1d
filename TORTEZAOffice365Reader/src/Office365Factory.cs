/*
 * Factory that the reader framework calls to get an Office 365 mail reader. One override takes
 * cloud-reader parameters and the other serves the general reader interface. Both construct an
 * Office365MailReader from the given parameters and key. If that constructor throws, they log the
 * error and stack trace and return null, so callers must check the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using TORTEZA.MailExaminerCommon;

using TORTEZA.Reader.Reader2.ICloudReader;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader;

namespace TORTEZA.Office365Reader
{
    public class Office365Factory : ICloudReaderFactory
    {
        #region Declaration

        /// <summary>
        /// Set once in the constructor and used only as the class label in error log entries.
        /// </summary>
        string m_ClassName;

        #endregion

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override TORTEZA.Reader.Reader2.ICloudReader.ICloudReader CreateInstance(CreateCloudParams p_objCreateInstanceParams, string p_strkey)
        {
            // Stays null when the reader's constructor throws, and that null is what the caller
            // receives.
            Office365MailReader objICloudReader = null;
            try
            {
                objICloudReader = new Office365MailReader(p_objCreateInstanceParams, p_strkey);
            }
            catch (Exception ex)
            {
                ExceptionLogger.logError("Class-> " + m_ClassName + "->CreateInstance()", ex);
                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
            return objICloudReader;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IReader2 CreateInstance(CreateParam p_objCreateInstanceParams, string p_strkey)
        {
            Office365MailReader objICloudReader = null;
            try
            {
                objICloudReader = new Office365MailReader(p_objCreateInstanceParams, p_strkey);
            }
            catch (Exception ex)
            {
                // The trailing 2 in the message tells this overload's failures apart from the
                // cloud-parameter overload's in the log.
                ExceptionLogger.logError("Class-> " + m_ClassName + "->CreateInstance() 2", ex);

                ExceptionLogger.logError("Stack Trace :: " + ex.StackTrace, null);
            }
            return objICloudReader;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Office365Factory()
        {

            m_ClassName = "Office365Factory";
        }
    }
}
