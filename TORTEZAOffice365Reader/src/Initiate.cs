/*
 * Builds and connects an EWS ExchangeService for a chosen Exchange version. It signs in either as
 * one user with that user's own credentials, or as an admin account that impersonates another
 * mailbox. Each method installs a process-wide certificate check, maps the version enum to a
 * service, sets credentials and finds the endpoint through autodiscover, which may follow only one
 * fixed redirect URL. Failures never propagate: they become the class's events and a null result,
 * with an autodiscover failure reported as invalid credentials and any other failure as a missing
 * user. Callers attach to the events before calling, because the events fire synchronously inside
 * the call.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Net.Security;
using System.Threading;
using System.Security.Cryptography;

namespace TORTEZA.Office365Reader
{
    class Initiate
    {

        #region Delegates

        /// <summary>
        /// Occurs when user enter invalid credentials
        /// </summary>
        internal delegate void InvalidCredentials(string office365UserID);

        /// <summary>
        /// Occurs when user is not found on the office 365
        /// </summary>
        internal delegate void UserNotFound(string office365UserId);

        #endregion

        #region EvenTs
        /// <summary>
        /// Occurs when user enter invalid credentials
        /// </summary>
        internal event InvalidCredentials InvalidCredentialsEvent;

        /// <summary>
        /// Occurs when user is not found on the office 365  
        /// </summary>
        internal event UserNotFound UserNotFoundEvent;

        /// <summary>
        /// Occurs when login failure
        /// </summary>
        public delegate void LoginFailure(string userid);

        /// <summary>
        /// Raised alongside the more specific event on every failure in the impersonation path; the
        /// non-impersonating Authenticate never raises it.
        /// </summary>
        public event LoginFailure LoginFailureEvent;
        #endregion

        #region Public Methods

        /// <summary>
        /// To Authenticate user on Office 365 on behalf another admin
        /// </summary> 
        /// <param name="p_impersonatedUser">impersone another users</param> 
        /// <returns>Returns exchange service object</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal ExchangeService AuthenticateUserImpersonation(String p_impersonatedUser, string p_AdminID, string p_AdminPassword, Office365Engine.ExchangeServerVersion p_serverVersion)
        {
            // Stays null, and is returned as null, when the version has no case below or either
            // admin credential is empty.
            ExchangeService exchangeService = null;
            // The outer handler only sees exceptions thrown from inside the inner catch blocks,
            // such as from an event subscriber or the logger; it logs them and the method then
            // returns whatever exchangeService holds at that point.
            try
            {
                try
                {
                    // ServicePointManager is static, so this callback replaces the certificate
                    // check for every HTTPS request in the process, not only this service's.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
                    // Maps the five ExchangeServerVersion values one to one onto EWS schema
                    // versions; for example Exchange2010_SP2 (3) gives
                    // ExchangeVersion.Exchange2010_SP2, and any other value leaves the service
                    // null.
                    switch (p_serverVersion)
                    {
                        case Office365Engine.ExchangeServerVersion.EXCHANGE2007SP1: exchangeService = new ExchangeService(ExchangeVersion.Exchange2007_SP1); break;
                        case Office365Engine.ExchangeServerVersion.EXCHANGE2010: exchangeService = new ExchangeService(ExchangeVersion.Exchange2010); break;
                        case Office365Engine.ExchangeServerVersion.EXCHANGE2010SP1: exchangeService = new ExchangeService(ExchangeVersion.Exchange2010_SP1); break;
                        case Office365Engine.ExchangeServerVersion.Exchange2010_SP2: exchangeService = new ExchangeService(ExchangeVersion.Exchange2010_SP2); break;
                        case Office365Engine.ExchangeServerVersion.Exchange2013: exchangeService = new ExchangeService(ExchangeVersion.Exchange2013); break;
                    }
                    if (exchangeService != null)
                    {
                        if (!String.IsNullOrEmpty(p_AdminID) && !String.IsNullOrEmpty(p_AdminPassword))
                        {
                            exchangeService.TraceEnabled = false;
                            // Skips the Active Directory service connection point lookup, so
                            // autodiscover relies on its other discovery steps.
                            exchangeService.EnableScpLookup = false;
                            exchangeService.Credentials = new WebCredentials(p_AdminID, p_AdminPassword);
                            // These entries bracket autodiscover; a Before entry with no matching
                            // After entry marks a call that threw inside autodiscover and went to
                            // a catch block.
                            ExceptionLogger.logError("::::::::Before Authenticating ::::::::" + p_impersonatedUser, null);
                            // The first autodiscover resolves the endpoint with the admin's own
                            // address and credentials; a failure here reaches the catch blocks
                            // before any impersonation is set.
                            exchangeService.AutodiscoverUrl(p_AdminID, RedirectionUrlValidationCallback);

                            // Impersonation is set only for a non-empty address; the second
                            // autodiscover then looks up the impersonated user's address, and its
                            // result replaces the Url found by the first call.
                            if (!string.IsNullOrEmpty(p_impersonatedUser))
                                exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, p_impersonatedUser);

                            exchangeService.AutodiscoverUrl(p_impersonatedUser, RedirectionUrlValidationCallback);
                            ExceptionLogger.logError("::::::::After Authenticating ::::::::" + p_impersonatedUser, null);
                            if (exchangeService != null && exchangeService.Url != null)
                            {
                                HttpWebRequest HttpWebRequest = WebRequest.Create(exchangeService.Url) as HttpWebRequest;
                                if (HttpWebRequest != null)
                                {
                                    HttpWebRequest.KeepAlive = false;
                                    HttpWebRequest.SendChunked = true;
                                    HttpWebRequest.ReadWriteTimeout = int.MaxValue;
                                    HttpWebRequest.Timeout = int.MaxValue;

                                    // int.MaxValue milliseconds is about 24.8 days, which in
                                    // practice removes the per-request time limit on long mailbox
                                    // operations.
                                    exchangeService.Timeout = int.MaxValue;
                                    exchangeService.TraceEnabled = false;
                                }
                            }
                        }
                        else
                        {
                            // An empty admin ID or password yields null without contacting the
                            // server or raising any event.
                            exchangeService = null;
                        }
                    }
                }
                catch (AutodiscoverLocalException exlocal)
                {
                    // AutodiscoverLocalException is caught before the general handler, so
                    // autodiscover failures count as invalid credentials; both events carry the
                    // admin ID, not the impersonated user.
                    if (InvalidCredentialsEvent != null)
                    {
                        InvalidCredentialsEvent(p_AdminID);
                    }
                    if (LoginFailureEvent != null)
                    {
                        LoginFailureEvent(p_AdminID);
                    }
                    ExceptionLogger.logError("Office365Writer Initiate Class AuthenticateUserImpersonation() :", exlocal);
                    return null;
                }
                catch (Exception ex)
                {
                    // Every other failure, including errors from the impersonated user's lookup,
                    // is reported as user-not-found, again with the admin ID.
                    if (UserNotFoundEvent != null)
                    {
                        UserNotFoundEvent(p_AdminID);
                    }
                    // User does not have a valid mailbox  
                    if (LoginFailureEvent != null)
                    {
                        LoginFailureEvent(p_AdminID);
                    }
                    ExceptionLogger.logError("Office365Writer Initiate Class AuthenticateUserImpersonation() :", ex);
                    return null;
                }
            }
            catch (Exception p_Exception)
            {
                ExceptionLogger.logError("Office365Writer Initiate Class AuthenticateUserImpersonation() :", p_Exception);
            }
            return exchangeService;
        }

        /// <summary>
        /// Authentication without Impersonation( Local Admin or Normal User)
        /// </summary>
        /// <param name="p_office365UserId"></param>
        /// <param name="p_office365UserPassword"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal ExchangeService Authenticate(string p_office365UserId, string p_office365UserPassword, Office365Engine.ExchangeServerVersion p_serverVersion)
        {
            // Same construction steps as the impersonation path, but with a single autodiscover on
            // the user's own address and no LoginFailureEvent.
            ExchangeService exchangeService = null;
            try
            {
                try
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
                    switch (p_serverVersion)
                    {
                        case Office365Engine.ExchangeServerVersion.EXCHANGE2007SP1: exchangeService = new ExchangeService(ExchangeVersion.Exchange2007_SP1); break;
                        case Office365Engine.ExchangeServerVersion.EXCHANGE2010: exchangeService = new ExchangeService(ExchangeVersion.Exchange2010); break;
                        case Office365Engine.ExchangeServerVersion.EXCHANGE2010SP1: exchangeService = new ExchangeService(ExchangeVersion.Exchange2010_SP1); break;
                        case Office365Engine.ExchangeServerVersion.Exchange2010_SP2: exchangeService = new ExchangeService(ExchangeVersion.Exchange2010_SP2); break;
                        case Office365Engine.ExchangeServerVersion.Exchange2013: exchangeService = new ExchangeService(ExchangeVersion.Exchange2013); break;
                    }

                    if (exchangeService != null)
                    {
                        // An empty user ID or password returns null without any server call or
                        // event.
                        if (!String.IsNullOrEmpty(p_office365UserId) && !String.IsNullOrEmpty(p_office365UserPassword))
                        {
                            exchangeService.TraceEnabled = false;
                            exchangeService.EnableScpLookup = false;
                            exchangeService.Credentials = new WebCredentials(p_office365UserId, p_office365UserPassword);
                            ExceptionLogger.logError("::::::::Before Authenticating ::::::::" + p_office365UserId, null);
                            // Autodiscover with the user's own address; this is where wrong
                            // credentials or a missing mailbox surface as exceptions.
                            exchangeService.AutodiscoverUrl(p_office365UserId, RedirectionUrlValidationCallback);
                            ExceptionLogger.logError("::::::::After Authenticating ::::::::" + p_office365UserId, null);
                            if (exchangeService != null && exchangeService.Url != null)
                            {
                                HttpWebRequest HttpWebRequest = WebRequest.Create(exchangeService.Url) as HttpWebRequest;
                                if (HttpWebRequest != null)
                                {
                                    HttpWebRequest.KeepAlive = false;
                                    HttpWebRequest.SendChunked = true;
                                    HttpWebRequest.ReadWriteTimeout = int.MaxValue;
                                    HttpWebRequest.Timeout = int.MaxValue;

                                    // Same timeout as the impersonation path: int.MaxValue ms,
                                    // about 24.8 days.
                                    exchangeService.Timeout = int.MaxValue;
                                    exchangeService.TraceEnabled = false;
                                }
                            }
                        }
                        else
                        {
                            exchangeService = null;
                        }
                    }
                }
                catch (AutodiscoverLocalException exlocal)
                {
                    // Invalid user credentials
                    if (InvalidCredentialsEvent != null)
                    {
                        // Here an autodiscover failure is reported only as invalid credentials;
                        // unlike the impersonation path, LoginFailureEvent is not raised.
                        InvalidCredentialsEvent(p_office365UserId);
                    }
                    ExceptionLogger.logError("Office365Writer Initiate Class Authenticate() :", exlocal);
                    return null;
                }
                catch (Exception ex)
                {
                    // User does not have a valid mailbox
                    if (UserNotFoundEvent != null)
                    {
                        // Any other exception is treated as the user having no valid mailbox.
                        UserNotFoundEvent(p_office365UserId);
                    }
                    ExceptionLogger.logError("Office365Writer Initiate Class Authenticate() :", ex);
                    return null;
                }
            }
            catch (Exception p_Exception)
            {
                // Reached only if a subscriber or the logger throws inside an inner catch; the
                // method then returns the service built so far.
                ExceptionLogger.logError("Office365Writer Initiate Class Authenticate() :", p_Exception);
            }
            return exchangeService;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Autodiscover redirection handler
        /// </summary>
        /// <param name="redirectionUrl"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            // The default for the validation callback is to reject the URL.
            bool result = false;

            // The redirection URL is considered valid only if it is the
            // HTTPS autodiscover endpoint of the hosted service.
            if (redirectionUrl == "https://autodiscover-s.outlook.com/autodiscover/autodiscover.xml")
            {
                // Use HTTPS for redirection URL
                result = true;
            }
            // Returning false makes autodiscover refuse the redirect, so a redirect to any other
            // URL is not followed.
            return result;
        }

        /// <summary>
        /// Validates the server certificate for office 365 access
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool RemoteCertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when the TLS stack reported no policy errors; a
            // name mismatch, an untrusted chain or a missing certificate each reject the
            // connection.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        #endregion
    }
}
