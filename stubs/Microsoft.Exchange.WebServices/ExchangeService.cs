// Stand-in for the EWS Managed API's ExchangeService, credentials, impersonation and autodiscover
// (Microsoft.Exchange.WebServices.Data), and for the Exchange Online sign-in behind them; not the
// published library. Written from this project's callers: the mailboxes live in the folder that
// EWS_STORE names (see MailStore.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The server versions a service can ask for.</summary>
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1
    }

    /// <summary>How an impersonated user is named.</summary>
    public enum ConnectingIdType
    {
        SmtpAddress
    }

    /// <summary>What a service traces (tracing writes nothing here).</summary>
    [Flags]
    public enum TraceFlags
    {
        None = 0
    }

    /// <summary>Decides whether autodiscover may follow a redirection.</summary>
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    /// <summary>A user name and password.</summary>
    public class WebCredentials
    {
        internal readonly string m_user;
        internal readonly string m_password;

        public WebCredentials(string username, string password)
        {
            m_user = username;
            m_password = password;
        }
    }

    /// <summary>The mailbox a service acts on for its signed-in account.</summary>
    public class ImpersonatedUserId
    {
        internal readonly string m_id;

        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            m_id = id;
        }
    }

    /// <summary>
    /// A connection to the mailbox server. Each operation checks the credentials and the
    /// impersonation right again, as the server does for every request.
    /// </summary>
    public class ExchangeService
    {
        /// <summary>Where Exchange Online redirects autodiscover for its mailboxes.</summary>
        internal const string AUTODISCOVER_REDIRECT = "https://autodiscover-s.outlook.com/autodiscover/autodiscover.xml";

        /// <summary>The endpoint that autodiscover hands out; nothing contacts it.</summary>
        internal static readonly Uri EWS_URL = new Uri("https://localhost/EWS/Exchange.asmx");

        /// <summary>Set for a service that acts on a mailbox directly, as the store's administrator does.</summary>
        private string m_storeMailbox;

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            RequestedServerVersion = requestedServerVersion;
        }

        /// <summary>A service acting on a mailbox without signing in, for the administrator's command (MailStoreAdmin).</summary>
        internal static ExchangeService ForMailbox(string p_mailbox)
        {
            if (!MailStore.Exists(p_mailbox))
            {
                throw new ServiceRemoteException("The SMTP address has no mailbox associated with it.");
            }
            return new ExchangeService(ExchangeVersion.Exchange2013) { m_storeMailbox = MailStore.Normalize(p_mailbox), Url = EWS_URL };
        }

        public ExchangeVersion RequestedServerVersion { get; }

        public WebCredentials Credentials { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        public Uri Url { get; private set; }

        public int Timeout { get; set; } = 100000;

        public bool TraceEnabled { get; set; }

        public TraceFlags TraceFlags { get; set; }

        public bool EnableScpLookup { get; set; } = true;

        public bool KeepAlive { get; set; } = true;

        /// <summary>
        /// Finds the service endpoint for a mailbox. It succeeds when the address is a mailbox of the
        /// store and the credentials are that mailbox's own, or an --admin account's of its domain;
        /// the redirection to the Exchange Online autodiscover service must be accepted by the callback.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            WebCredentials l_cred = Credentials;
            if (string.IsNullOrEmpty(emailAddress) || !MailStore.Exists(emailAddress) || l_cred == null
                || !MailStore.CheckPassword(l_cred.m_user, l_cred.m_password) || !MayOpen(l_cred.m_user, emailAddress))
            {
                throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
            }
            if (validateRedirectionUrlCallback == null || !validateRedirectionUrlCallback(AUTODISCOVER_REDIRECT))
            {
                throw new AutodiscoverLocalException("Autodiscover blocked a potentially insecure redirection to " + AUTODISCOVER_REDIRECT + ".");
            }
            Url = EWS_URL;
        }

        /// <summary>Finds the child folders of a folder that match a filter.</summary>
        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            string l_mailbox = OpenMailbox();
            List<Folder> l_folders = MailStore.ChildFolders(l_mailbox, parentFolderId.UniqueId)
                .Select(r => new Folder(this, l_mailbox, r))
                .Where(f => searchFilter == null || searchFilter.Matches(f.FilterValue))
                .ToList();
            return new FindFoldersResults(l_folders, view);
        }

        /// <summary>True when the account may act on the mailbox: its own, or any of its domain for an --admin.</summary>
        private static bool MayOpen(string p_account, string p_mailbox)
        {
            return MailStore.Normalize(p_account) == MailStore.Normalize(p_mailbox)
                || (MailStore.IsAdmin(p_account) && MailStore.DomainOf(p_account) == MailStore.DomainOf(p_mailbox));
        }

        /// <summary>
        /// Checks a request as the server does and gives the mailbox it acts on: the impersonated
        /// user's when one is set, else the signed-in account's.
        /// </summary>
        internal string OpenMailbox()
        {
            if (m_storeMailbox != null)
            {
                return m_storeMailbox;
            }
            if (Url == null)
            {
                throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            }
            WebCredentials l_cred = Credentials;
            if (l_cred == null || !MailStore.CheckPassword(l_cred.m_user, l_cred.m_password))
            {
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
            }
            ImpersonatedUserId l_imp = ImpersonatedUserId;
            string l_mailbox = l_imp != null ? l_imp.m_id : l_cred.m_user;
            if (string.IsNullOrEmpty(l_mailbox) || !MailStore.Exists(l_mailbox))
            {
                throw new ServiceRemoteException("The SMTP address has no mailbox associated with it.");
            }
            if (!MayOpen(l_cred.m_user, l_mailbox))
            {
                throw new ServiceRemoteException("The account does not have permission to impersonate the requested user.");
            }
            return MailStore.Normalize(l_mailbox);
        }
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    using Microsoft.Exchange.WebServices.Data;

    /// <summary>Autodiscover found no endpoint for the address with these credentials.</summary>
    public class AutodiscoverLocalException : ServiceLocalException
    {
        public AutodiscoverLocalException(string message) : base(message)
        {
        }
    }
}
