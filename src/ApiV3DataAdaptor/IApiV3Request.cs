/*
 * Contract for one kind of Blpapi request: it builds the Request for a Session and turns a
 * returned Event into an IApiV3Response.
 */
using Bloomberglp.Blpapi;

namespace ApiV3DataAdaptor
{
    public interface IApiV3Request
    {
        Request CreateRequest(Session session,IRequestArguments arguments, CorrelationID cId);

        IApiV3Response CreateResponse(Event eventObj, Session session);

        string ServiceUri { get;}

       string RequestName { get; }
       string ResponseName { get; }
    }
}
