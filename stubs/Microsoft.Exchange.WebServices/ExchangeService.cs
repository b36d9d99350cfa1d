// Stand-in for the EWS Managed API's ExchangeService (Microsoft.Exchange.WebServices.Data); not the
// published library. Written from this project's callers.
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// A connection to one mailbox server.
    /// </summary>
    public class ExchangeService
    {
    }
}
