/*
 * Holds fixed text: two failure phrases and the full type name of the web services request
 * exception.
 */
namespace TORTEZA.Office365Reader
{
    public static class Messages
    {
        public const string Request_Failed = "The request failed";
        public const string connection_closed = "The underlying connection was closed";
        public const string ServiceRequestException = "Microsoft.Exchange.WebServices.Data.ServiceRequestException";
    }
}
