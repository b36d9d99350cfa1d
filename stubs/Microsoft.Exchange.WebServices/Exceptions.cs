// Stand-in for the EWS Managed API's exceptions (Microsoft.Exchange.WebServices.Data) as this
// project's callers catch them; not the published library. Local errors are found by the client,
// remote ones come back from the Exchange Online server that the mailbox store stands in for.
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>An error found on the client side, before or after a request.</summary>
    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message)
        {
        }
    }

    /// <summary>A request used something that the requested server version lacks.</summary>
    public class ServiceVersionException : ServiceLocalException
    {
        public ServiceVersionException(string message) : base(message)
        {
        }
    }

    /// <summary>A property was read that the object does not hold.</summary>
    public class ServiceObjectPropertyException : ServiceLocalException
    {
        public ServiceObjectPropertyException(string message) : base(message)
        {
        }
    }

    /// <summary>The server refused or failed a request.</summary>
    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException(string message) : base(message)
        {
        }
    }

    /// <summary>A request could not be carried out (transport or HTTP failure).</summary>
    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException(string message) : base(message)
        {
        }
    }

    /// <summary>The server is throttling the account and asks the client to wait.</summary>
    public class ServerBusyException : ServiceRemoteException
    {
        public ServerBusyException(string message, int backOffMilliseconds) : base(message)
        {
            BackOffMilliseconds = backOffMilliseconds;
        }

        public int BackOffMilliseconds { get; }
    }
}
