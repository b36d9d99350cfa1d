/*
 * Public entry point that authenticates against Exchange by handing the work to a fresh Initiate
 * object and relaying Initiate's failure notices through its own events. Authenticate checks the
 * admin credentials, wires Initiate's events to this object's forwarding handlers, picks the
 * impersonation or direct path, and returns the connected service or null. The forwarding handlers
 * re-raise InvalidCredentialsEvent and UserNotFoundEvent to the engine's subscribers and log any
 * exception those subscribers throw. A login failure only records the user ID in m_failedUsername.
 * Subscribers must be attached before Authenticate is called, because the events fire
 * synchronously during it.
 */
using System;

using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Net.Security;
using System.Net.Mail;

using log4net;
using System.Security.Cryptography;

namespace TORTEZA.Office365Reader
{
    public class Office365Engine
    {
        #region Declaration

        /// <summary>
        /// Set by the login-failure handler to the admin ID of the last failed impersonated login;
        /// nothing here clears it, so it keeps that value across later successful calls.
        /// </summary>
        public string m_failedUsername;

        #endregion

        #region EVENTS

        /// <summary>
        /// Occurs when the upload rate is received
        /// </summary>
        public delegate void GetUploadRateDelegate(string uploadRate);
        /// <summary>
        /// Raised only through objEmail_GetUploadRateEvent, which passes the rate string on
        /// unchanged.
        /// </summary>
        public event GetUploadRateDelegate GetUploadRateEvent;

        /// <summary>
        /// Occurs when user enter invalid credentials
        /// </summary>
        public delegate void InvalidCredentials(string office365UserId);
        public event InvalidCredentials InvalidCredentialsEvent;

        /// <summary>
        /// Occurs when user is not found on the office 365   
        /// </summary>
        public delegate void UserNotFound(string office365UserId);
        public event UserNotFound UserNotFoundEvent;

        #endregion

        #region ENUM

        /// <summary>
        /// Initiate matches the values 0 to 4 case by case, and each maps to the EWS
        /// ExchangeVersion of the same release.
        /// </summary>
        public enum ExchangeServerVersion
        {
            EXCHANGE2007SP1 = 0,
            EXCHANGE2010 = 1,
            EXCHANGE2010SP1 = 2,
            Exchange2010_SP2 = 3,
            Exchange2013 = 4
        }
        #endregion

        #region Public Methods

        #region Authenticate

        /// <summary>
        /// To Authenticate user on Office 365
        /// </summary>
        /// <param name="p_impersonatedUser">impersone another users</param>
        /// <param name="p_AdminUserID">impersone user id</param>
        /// <param name="p_AdminPSW">impersone user password</param>
        /// <param name="p_isImpersonation">To check impersonated is enabled</param>
        /// <returns>Returns exchange service object</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExchangeService Authenticate(string p_impersonatedUser, string p_AdminUserID, string p_AdminPSW, ExchangeServerVersion serverVersion, bool p_isImpersonation)
        {
            ExchangeService exchangeService = null;
            try
            {
                // An empty admin ID or password returns null without creating Initiate or raising
                // events; in the direct path these credentials belong to the user signing in.
                if (!String.IsNullOrEmpty(p_AdminUserID) && !String.IsNullOrEmpty(p_AdminPSW))
                {
                    Initiate objInitiate = new Initiate();
                    // Removing before adding keeps each handler attached once; on a freshly
                    // created object the removals do nothing.
                    objInitiate.InvalidCredentialsEvent -= objInitiate_InvalidCredentialsEvent;
                    objInitiate.UserNotFoundEvent -= objInitiate_UserNotFoundEvent;
                    objInitiate.LoginFailureEvent -= objInitiate_O365LoginFail;

                    objInitiate.InvalidCredentialsEvent += objInitiate_InvalidCredentialsEvent;
                    objInitiate.UserNotFoundEvent += objInitiate_UserNotFoundEvent;
                    objInitiate.LoginFailureEvent += objInitiate_O365LoginFail;

                    // With impersonation, p_impersonatedUser is the mailbox to act for; in the
                    // direct path it is not used.
                    if (p_isImpersonation == true)
                        exchangeService = objInitiate.AuthenticateUserImpersonation(p_impersonatedUser, p_AdminUserID, p_AdminPSW, serverVersion);
                    else
                        exchangeService = objInitiate.Authenticate(p_AdminUserID, p_AdminPSW, serverVersion);

                    // Detaches the forwarding handlers after the call returns, so through them the
                    // discarded Initiate no longer references this engine.
                    objInitiate.InvalidCredentialsEvent -= objInitiate_InvalidCredentialsEvent;
                    objInitiate.UserNotFoundEvent -= objInitiate_UserNotFoundEvent;
                    objInitiate = null;
                }
            }
            catch (Exception p_Exception)
            {
                // Catches only what escapes Initiate itself, which already turns its own failures
                // into events and a null result.
                ExceptionLogger.logError("Office365Writer Office365Engine Class Authenticate() :", p_Exception);
            }
            return exchangeService;
        }
        #endregion

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void objInitiate_O365LoginFail(string userid)
        {
            // Only records the ID; no engine event is raised for a login failure.
            this.m_failedUsername = userid;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void objEmail_GetUploadRateEvent(string uploadRate)
        {
            try
            {
                // A subscriber's exception is logged and swallowed here, so it never reaches the
                // code that raised the event.
                if (GetUploadRateEvent != null)
                {
                    GetUploadRateEvent(uploadRate);
                }
            }
            catch (Exception p_Exception)
            {
                ExceptionLogger.logError("Office365Writer Office365Engine Class objEmail_GetUploadRateEvent() :", p_Exception);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void objInitiate_InvalidCredentialsEvent(string office365UserId)
        {
            // Re-raises Initiate's event with the same ID; catching here keeps a failing
            // subscriber from landing in Initiate's outer catch.
            try
            {
                if (InvalidCredentialsEvent != null)
                {
                    InvalidCredentialsEvent(office365UserId);
                }
            }
            catch (Exception p_Exception)
            {
                ExceptionLogger.logError("Office365Writer Office365Engine Class objInitiate_InvalidCredentialsEvent() :", p_Exception);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void objInitiate_UserNotFoundEvent(string office365UserId)
        {
            try
            {
                if (UserNotFoundEvent != null)
                {
                    UserNotFoundEvent(office365UserId);
                }
            }
            catch (Exception p_Exception)
            {
                ExceptionLogger.logError("Office365Writer Office365Engine Class objInitiate_UserNotFoundEvent() :", p_Exception);
            }
        }
        #endregion
    }
}
