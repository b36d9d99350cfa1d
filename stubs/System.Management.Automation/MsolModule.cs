// Stand-in for the MSOnline PowerShell module's Connect-MsolService and Get-MsolUser; not the
// published module. Written from this project's callers. It answers from the mailbox folder of
// the EWS stand-in (EWS_STORE): an --admin account may connect, and the users of its tenant are
// the mailboxes of its domain.
namespace System.Management.Automation.Runspaces
{
    using System.Collections.ObjectModel;
    using Microsoft.Exchange.WebServices.Data;

    /// <summary>
    /// The cmdlets of the MSOnline module.
    /// </summary>
    internal static class MsolModule
    {
        /// <summary>
        /// Runs one of the module's cmdlets; null when the module has no such command.
        /// </summary>
        internal static Collection<PSObject> Run(Runspace p_objRunspace, Command p_objCommand, PipelineReader<object> p_objErrors)
        {
            Collection<PSObject> colOutput = new Collection<PSObject>();
            switch (p_objCommand.CommandText.ToLowerInvariant())
            {
                case "connect-msolservice":
                    PSCredential objCredential = null;
                    foreach (CommandParameter objParameter in p_objCommand.Parameters)
                    {
                        if (string.Equals(objParameter.Name, "Credential", StringComparison.OrdinalIgnoreCase))
                        {
                            objCredential = objParameter.Value as PSCredential;
                        }
                    }
                    string strError = Connect(objCredential);
                    if (strError != null)
                    {
                        p_objErrors.Write(new InvalidOperationException(strError));
                    }
                    else
                    {
                        p_objRunspace.m_strMsolAccount = objCredential.UserName;
                    }
                    return colOutput;
                case "get-msoluser":
                    if (p_objRunspace.m_strMsolAccount == null)
                    {
                        p_objErrors.Write(new InvalidOperationException("You must call the Connect-MsolService cmdlet before calling any other cmdlets."));
                        return colOutput;
                    }
                    foreach (string strAddress in MailStore.Mailboxes(MailStore.DomainOf(p_objRunspace.m_strMsolAccount)))
                    {
                        PSObject objUser = new PSObject();
                        objUser.Properties.Add(new PSPropertyInfo("UserPrincipalName", strAddress));
                        colOutput.Add(objUser);
                    }
                    return colOutput;
            }
            return null;
        }

        /// <summary>
        /// Checks the credential against the mailbox folder; returns the error, or null when the
        /// account may connect.
        /// </summary>
        private static string Connect(PSCredential p_objCredential)
        {
            if (p_objCredential == null)
            {
                return "Cannot process argument: the Credential parameter is missing.";
            }
            if (!MailStore.CheckPassword(p_objCredential.UserName, p_objCredential.PlainPassword()))
            {
                return "Authentication Error: Bad username or password.";
            }
            if (!MailStore.IsAdmin(p_objCredential.UserName))
            {
                return "Access Denied. You do not have permissions to call this cmdlet.";
            }
            return null;
        }
    }
}
