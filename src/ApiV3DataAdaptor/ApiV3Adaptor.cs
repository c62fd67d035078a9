/*
 * Drives one Bloomberg API session for synchronous and asynchronous request/response calls,
 * subscriptions and metering pings. Request and subscription calls first go through OpenService.
 * OpenService lazily creates and starts the session through CreateSession, and it records which of
 * six known service URIs are open in _serviceStatusMapper. Requests are sent on a private
 * EventQueue and GetResponse waits up to 15 seconds for them. Field lists longer than 25 are split
 * into chunked requests whose responses are merged. Subscription events instead arrive on the
 * session handler ProcessEvent, which passes them to every registered subscription request and
 * raises the results through OnApiV3Response or OnApiV3ErrorResponse. Correlation IDs of sent
 * requests and subscriptions are kept so Cancel and Dispose can cancel them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Bloomberg.Util;
using Bloomberglp.Blpapi;
using EventHandler = Bloomberglp.Blpapi.EventHandler;

namespace ApiV3DataAdaptor
{
    ///<summary>
    /// Wrapper class for supporting Bloomberg API 3.0
    /// </summary>
    public class ApiV3Adaptor : IDisposable
    {
        /// <summary>
        /// The one session shared by every request and subscription. CreateSession replaces it when
        /// it is not started, and the thread-pool callback queued by Dispose sets it to null.
        /// </summary>
        Session _session;

        /// <summary>
        /// Maps each of the six service URIs seeded in BuildServiceStatusMapper to whether that
        /// service is open on the current session. OpenService indexes it directly, so a URI
        /// outside these keys throws KeyNotFoundException. Every session stop, termination or
        /// failed start resets all entries to false.
        /// </summary>
        Dictionary<string, bool> _serviceStatusMapper;

        /// <summary>
        /// Text of the most recent failure, overwritten by session, service, request and
        /// subscription errors. Subscription status errors are stored here without raising any
        /// event.
        /// </summary>
        private string _lastError;

        /// <summary>
        /// True only while the current session is started. CreateSession and the SessionStarted
        /// message set it. Stop or termination messages, failed starts and Dispose clear it.
        /// </summary>
        private bool _isSessionStarted;

        /// <summary>
        /// This is the subscription list for the tracking the session subscriptions.
        /// </summary>
        private List<CorrelationID> _subscriptions = new List<CorrelationID>();

        /// <summary>
        /// Correlation IDs of every request sent by SendRequest, SendSplitRequests and
        /// SendMeteringTail, kept so Cancel and Dispose can cancel requests still in flight. Only
        /// those two methods remove entries.
        /// </summary>
        private List<CorrelationID> _correlationIDs = new List<CorrelationID>();

        /// <summary>
        /// This is the subscription request list
        /// </summary>
        private List<IApiV3Request> _subscriptionRequests = new List<IApiV3Request>();

        /// <summary>
        /// This is the name exceptions that are part of the reponse.
        /// </summary>
        private static readonly Name EXCEPTIONS = new Name("exceptions");
        /// <summary>
        /// This is the name field id that are part of the API.
        /// </summary>
        private static readonly Name FIELD_ID = new Name("fieldId");
        /// <summary>
        /// This is the name reason that is part of the response.
        /// </summary>
        private static readonly Name REASON = new Name("reason");
        /// <summary>
        /// This is teh name category that is part of the response.
        /// </summary>
        private static readonly Name CATEGORY = new Name("category");
        /// <summary>
        /// This is the name desc that is part of response.
        /// </summary>
        private static readonly Name DESCRIPTION = new Name("description");
        /// <summary>
        /// This is the name for error code.
        /// </summary>
        private static readonly Name ERROR_CODE = new Name("errorCode");
        /// <summary>
        /// This is the name for source.
        /// </summary>
        private static readonly Name SOURCE = new Name("source");
        /// <summary>
        /// This is the name for security error.
        /// </summary>
        private static readonly Name SECURITY_ERROR = new Name("securityError");

        private static readonly Name MESSAGE = new Name("message");
        /// <summary>
        /// This is the name for response error.
        /// </summary>
        private static readonly Name RESPONSE_ERROR = new Name("responseError");
        /// <summary>
        /// This is the name for security data.
        /// </summary>
        private static readonly Name SECURITY_DATA = new Name("securityData");
        /// <summary>
        /// This is the name for field exception.
        /// </summary>
        private static readonly Name FIELD_EXCEPTIONS = new Name("fieldExceptions");
        /// <summary>
        /// This is the name for error info.
        /// </summary>
        private static readonly Name ERROR_INFO = new Name("errorInfo");

        /// <summary>
        /// Largest field count sent in one request. SendRequest hands longer field lists to
        /// SendSplitRequests, which sends them in chunks of this size.
        /// </summary>
        private static readonly int MAXIMUM_NUMBER_OF_FIELDS = 25;

        /// <summary>
        /// Constructor for Bloomberg API 3.0 wrapper.
        /// </summary>
        public ApiV3Adaptor()
        {
            // Seeds the service map before any session exists, so OpenService can look up a known
            // URI on the very first call.
            this.BuildServiceStatusMapper();
        }

        /// <summary>
        /// Initializes the dictionary object to hold the service status.
        /// </summary>
        private void BuildServiceStatusMapper()
        {
            _serviceStatusMapper = new Dictionary<string, bool>();
            _serviceStatusMapper.Add("//blp/bqldsvc", false);
            _serviceStatusMapper.Add("//blp/bqlmsvc", false);
            _serviceStatusMapper.Add("//blp/bbmdsvc", false);
            _serviceStatusMapper.Add("//blp/refdata", false);
            _serviceStatusMapper.Add("//blp/mktdata", false);
            _serviceStatusMapper.Add("//blp/tasvc", false);
        }

        /// <summary>
        /// Marks every known service as closed whenever the session is found stopped, terminated,
        /// not started or disposed. The next OpenService then opens the service again on the new
        /// session.
        /// </summary>
        private void ResetServiceMapper()
        {
            _serviceStatusMapper["//blp/bqldsvc"] = false;
            _serviceStatusMapper["//blp/bqlmsvc"] = false;
            _serviceStatusMapper["//blp/bbmdsvc"] = false;
            _serviceStatusMapper["//blp/refdata"] = false;
            _serviceStatusMapper["//blp/mktdata"] = false;
            _serviceStatusMapper["//blp/tasvc"] = false;
        }

        /// <summary>
        /// Callback for the response event.
        /// </summary>
        /// <param name="response"></param>
        private void OnResponse(IApiV3Response response)
        {
            // Dispatch runs under _locker, and ProcessEvent already holds that lock when it calls
            // here; Monitor locks are re-entrant, so this works. Event handlers therefore run
            // while other adaptor work that needs the lock waits.
            lock (_locker)
            {
                // An ErrorResponse goes to OnApiV3ErrorResponse even when nobody listens to
                // OnApiV3Response. Any other response, a null one included, is raised through
                // OnApiV3Response only when that event has subscribers.
                if (OnApiV3Response != null || response is ErrorResponse)
                {
                    {
                        if (response is ErrorResponse)
                        {
                            if (OnApiV3ErrorResponse != null)
                            {
                                // The error event carries the response itself plus a
                                // ResponseErrorException built from the response's ToString text.
                                OnApiV3ErrorResponse(
                                                    this,
                                                     new OnApiV3ErrorResponseEventArg(((ErrorResponse)response).Message,
                                                          new ResponseErrorException(response.ToString()), response));
                            }
                            // Returning here keeps an error response from also reaching
                            // OnApiV3Response.
                            return;
                        }

                        OnApiV3Response(this, new OnApiV3ResponseEventArg(response));
                    }
                }
            }
        }

        /// <summary>
        /// Callback for the non response event.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        private void OnErrorResponse(String message, Exception exception)
        {
            // Unlike OnResponse this takes no lock, so it can be raised both from inside and from
            // outside _locker.
            if (OnApiV3ErrorResponse != null)
            {
                OnApiV3ErrorResponse(this, new OnApiV3ErrorResponseEventArg(message, exception));
            }
        }

        /// <summary>
        /// This method creates the session object by providing session options. 
        /// </summary>
        private bool CreateSession()
        {
            // Holding _locker stops concurrent callers from creating two sessions at once.
            lock (_locker)
            {
                try
                {
                    // A started session is reused as is; only a missing or non-started session is
                    // replaced.
                    if(_session != null 
                        && _isSessionStarted)
                        return true;
                    
                    if (_session != null)
                    {
                        // A session that exists but is not started is stopped before it is
                        // replaced.
                        _session.Stop();
                        _isSessionStarted = false;
                    }

                    // Default SessionOptions are used, and ProcessEvent becomes the session's
                    // handler for events that are not sent to a private queue.
                    _session = new Session(new SessionOptions(), ProcessEvent);
                    // Start blocks until the session starts or fails, and its result becomes the
                    // started flag.
                    _isSessionStarted = _session.Start();

                    // A failed start is logged and raised through OnApiV3ErrorResponse without an
                    // exception object.
                    if (!_isSessionStarted)
                    {
                        _lastError = "Failed to start session.";
                        LoggerFacade.SafeWrite(TraceLevel.Error, _lastError);
                        this.OnErrorResponse(_lastError, null);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions thrown while stopping, creating or starting the session are
                    // logged and raised with the exception, and the session is left marked not
                    // started.
                    _isSessionStarted = false;
                    this._lastError = "APIV3Adaptor Failed to create the session";
                    Bloomberg.Util.LoggerFacade.SafeWrite(TraceLevel.Error, _lastError, e);
                    this.OnErrorResponse(_lastError, e);
                }

                // On every failure path the map is reset before returning false, so a non-started
                // session never keeps services marked open.
                if (!_isSessionStarted)
                {
                    ResetServiceMapper();
                }
                
                return _isSessionStarted;
            }
        }

        /// <summary>
        /// This method is used to split the fields into chunks and send the request.
        /// </summary>
        /// <param name="requestType">APIV3 request.</param>
        /// <param name="arguments">Request arguments.</param>
        /// <returns></returns>
        private IApiV3Response SendSplitRequests(IApiV3Request requestType, IRequestArguments arguments)
        {
            IApiV3Response response = null;
            CorrelationID requestedId = null;
            List<IApiV3Response> responses = new List<IApiV3Response>();
            int numberOfSplits = 0;
            // The field list is copied first because arguments.Fields is reassigned to each chunk
            // below. After the loop, arguments.Fields holds only the last chunk.
            List<ExpressData.TField> fieldList = new List<ExpressData.TField>(arguments.Fields);
            int remainingCalls = 0;

            // Worked chunk counts: with 60 fields, remaining is 10 and numberOfCalls is 2, giving
            // 3 chunks of 25, 25 and 10. With 50 fields, remaining is 0, giving 2 chunks of 25.
            int remaining = arguments.Fields.Count % MAXIMUM_NUMBER_OF_FIELDS;
            int numberOfCalls = arguments.Fields.Count / MAXIMUM_NUMBER_OF_FIELDS ;

            if (remaining > 0)
            {
                numberOfSplits = numberOfCalls + 1;
            }
            else
            {
                numberOfSplits = numberOfCalls;
            }

            // Goes down by one for each non-null chunk response, so it reaches zero only when
            // every chunk answered.
            remainingCalls = numberOfSplits;

            for (int index = 0; index < numberOfSplits; index++)
            {
                // The last chunk takes a full 25 when the count divides evenly and otherwise only
                // the remainder, for example 10 fields starting at index 50 out of 60. This keeps
                // GetRange inside the list.
                if(index == (numberOfSplits) - 1)
                {
                    if (remaining == 0)
                    {
                        arguments.Fields = fieldList.GetRange(index * MAXIMUM_NUMBER_OF_FIELDS, MAXIMUM_NUMBER_OF_FIELDS);
                    }
                    else
                    {
                        arguments.Fields = fieldList.GetRange(index * MAXIMUM_NUMBER_OF_FIELDS, remaining);
                    }
                }
                else
                {
                    arguments.Fields = fieldList.GetRange(index * MAXIMUM_NUMBER_OF_FIELDS, MAXIMUM_NUMBER_OF_FIELDS);
                }

                // Each chunk gets its own Guid-based correlation ID, recorded before sending so
                // Cancel and Dispose can cancel it.
                requestedId = new CorrelationID(Guid.NewGuid());
                lock (_locker)
                    _correlationIDs.Add(requestedId);
                Request request = requestType.CreateRequest(_session, arguments, requestedId);
                // Chunks are sent one after another, each waiting up to 15 seconds in GetResponse.
                // A null reply from a timeout or session stop is not retried.
                response = this.GetResponse(requestType, requestedId, request, null);
                if (response != null)
                {
                    responses.Add(response);
                    remainingCalls--;
                }
            }

            // If any chunk returned null, the whole call returns null rather than a partial merge.
            if (remainingCalls == 0)
            {
                response = MergeSplitResponses(responses);
            }
            else
            {
                response = null;
            }

            return response;
        }

        /// <summary>
        /// This method is used to merge theresponses and convert to single response.
        /// </summary>
        /// <param name="responseList">List of responses.</param>
        /// <returns></returns>
        private IApiV3Response MergeSplitResponses(List<IApiV3Response> responseList)
        {
            IApiV3Response mergedResponse = null;

            // Splitting only happens above 25 fields, so this is reached with at least two
            // responses. The first response object becomes the accumulator and is changed in
            // place: the fields and rows of the others are appended to it in chunk order.
            if (responseList.Count > 1)
            {
                mergedResponse = responseList[0];
            }

            for (int index = 1; index < responseList.Count; index++)
            {
                mergedResponse.Fields.AddRange(responseList[index].Fields);

                for (int rowIndex = 0; rowIndex < responseList[index].Rows.Count; rowIndex++)
                {
                    mergedResponse.AddRow(responseList[index].Rows[rowIndex]);
                }
            }
            return mergedResponse;
        }

        private Request CreateMeteringRequest()
        {
            try
            {
                // The ping is a PingRequest on the reference data service. Any failure here is
                // logged and turned into null.
                return _session.GetService("//blp/refdata").CreateRequest("PingRequest");
            }
            catch (Exception e)
            {
                LoggerFacade.SafeWrite(TraceLevel.Error, "API metering request creation has failed.", e);
                return null;
            }
        }

        /// <summary>
        /// This method is used to send the metering tail to backend.
        /// </summary>
        /// <param name="tail">Metering tail information.</param>
        /// <returns>True if send is successful, false otherwise.</returns>
        private bool SendMeteringTail(string tail)
        {
            // The tail goes to BofaddinImports.SendOscarMetric on every call, before the registry
            // flag decides whether a session ping is also sent.
            BofaddinImports.SendOscarMetric(tail);
            // With API ping metrics disabled, the method reports success without touching the
            // session.
            if (!ApiRegistrySettings.IsEnabledForBlpapiPingMetrics)
            {
                return true;
            }

            // The ReferenceRequest supplies the service URI and the response factory for
            // GetResponse; the ping itself comes from CreateMeteringRequest.
            var request = new ReferenceRequest();

            try
            {
                if (!this.OpenService(request.ServiceUri))
                {
                    return false;
                }
                Request dataRequest = CreateMeteringRequest();

                if(dataRequest == null)
                {
                    return false;
                }
                CorrelationID cID = new CorrelationID(Guid.NewGuid());
                lock (_locker)
                    _correlationIDs.Add(cID);
                // The tail travels with the request. The reply is waited for but ignored, so the
                // method returns true even when the wait times out.
                GetResponse(request, cID, dataRequest, tail);

                return true;
            }
            catch (Exception e)
            {
                LoggerFacade.SafeWrite(TraceLevel.Error, "API metering request creation has failed.", e);
                return false;
            }
        }

        /// <summary>
        /// This method tries to open the service with the provided URI.
        /// </summary>
        /// <param name="serviceUri">Service URI.</param>
        /// <returns>True if success, false otherwise.</returns>
        private bool OpenService(string serviceUri)
        {
            // A started session must exist before any map entry is checked, so the entries always
            // describe the current session.
            if (!CreateSession())
            {
                return false;
            }

            bool result = false;
            
            lock (_locker)
            {
                // A service already marked open is not opened again. Entries become true after a
                // successful open here or after a ServiceOpened message.
                if (_serviceStatusMapper[serviceUri])
                    return true;

                // OpenService blocks until the service opens or fails. Its result is stored, so a
                // failure leaves the entry false and the next call tries again.
                result = _session.OpenService(serviceUri);

                _serviceStatusMapper[serviceUri] = result;
                if(!result)
                {
                    _lastError = "Failed to open " + serviceUri;
                    LoggerFacade.SafeWrite(TraceLevel.Error, _lastError);
                    this.OnErrorResponse(_lastError, null);
                }
                
            }

            return result;
        }

        /// <summary>
        /// Sends one request on a private EventQueue, so its events bypass ProcessEvent, and waits
        /// for its final event. Returns the response built from the last event handled, or null
        /// when no event arrives before the deadline.
        /// </summary>
        private IApiV3Response GetResponse(IApiV3Request requestType, CorrelationID cID, Request request, string tail)
        {
            IApiV3Response response = null;
            EventQueue eventQueue = new EventQueue();
        
            // When ping metrics are disabled the tail is dropped, so the request goes through the
            // overload that takes no tail.
            if (!ApiRegistrySettings.IsEnabledForBlpapiPingMetrics)
            {
                tail = "";
            }

            if (string.IsNullOrEmpty(tail))
            {
                _session.SendRequest(request, eventQueue, cID);
            }
            else
            {
                _session.SendRequest(request, eventQueue, cID, tail);
            }

            // The 15-second deadline covers the whole exchange, not each event. Each pass waits
            // only for the time left, for example 9 seconds after partial responses have taken 6.
            DateTime endTime = DateTime.UtcNow + TimeSpan.FromSeconds(15);
            Event eventObj = null;

            bool keepProcessingEvents = true;

            while(keepProcessingEvents)
            {
                long time = (long) (endTime - DateTime.UtcNow).TotalMilliseconds;

                // Once the deadline has passed, the queue is only polled, without waiting.
                if(time > 0)
                {
                    eventObj = eventQueue.NextEvent(time);
                }
                else
                {
                    eventObj = eventQueue.TryNextEvent();
                }

                // No event means the wait has ended: any partial response built so far is
                // discarded and null is returned.
                if(eventObj == null)
                {
                    keepProcessingEvents = false;
                    return null;
                }

                switch(eventObj.Type)
                {
                    case Event.EventType.PARTIAL_RESPONSE:
                    {
                        // Each partial event replaces the previous response. What is returned is
                        // built from the last event handled, normally the final RESPONSE.
                        response = requestType.CreateResponse(eventObj, _session);
                        break;
                    }
                    case Event.EventType.RESPONSE:
                    {
                        response = requestType.CreateResponse(eventObj, _session);
                        keepProcessingEvents = false;
                        break;
                    }
                    // A REQUEST_STATUS event also ends the wait, and requestType builds its
                    // response the same way as for data.
                    case Event.EventType.REQUEST_STATUS:
                    {
                        response = requestType.CreateResponse(eventObj, _session);
                        keepProcessingEvents = false;
                        break;
                    }
                    default:
                        break;
                }

                // Only events that did not end the wait are scanned for session or request failure
                // messages. The messages of a final RESPONSE or REQUEST_STATUS reach only
                // CreateResponse.
                if(keepProcessingEvents)
                {
                    foreach(Message message in eventObj.GetMessages())
                    {
                        switch(message.MessageType.ToString())
                        {
                            case "SessionTerminated":
                            case "SessionStopped":
                                {
                                    // Session loss ends the wait and returns the last response
                                    // built, possibly null. It also marks services closed, so the
                                    // next call recreates the session.
                                    _isSessionStarted = false;
                                    ResetServiceMapper();
                                    keepProcessingEvents = false;
                                    break;
                                }
                            case "RequestFailure" :
                            {
                                    keepProcessingEvents = false;
                                    Element reason = message.GetElement(REASON);
                                    // The failure reason's source, code, category and description
                                    // are joined into one error text, which is raised without an
                                    // exception.
                                    string err = "Error: Source-" + reason.GetElementAsString(SOURCE)
                                            + ", Code-" + reason.GetElementAsString(ERROR_CODE)
                                            + ", category-" + reason.GetElementAsString(CATEGORY)
                                            + ", desc-" + reason.GetElementAsString(DESCRIPTION);

                                    _lastError = err;
                                    this.OnErrorResponse(_lastError, null);
                                    break;
                            }
                        }
                    }
                }
            } // end of while

              return response;
        }

        /// <summary>
        /// Completes BeginSendRequest. The delegate arrives as AsyncState so EndInvoke can fetch
        /// the result, which OnResponse then raises as an event.
        /// </summary>
        private void SendRequestCallback(IAsyncResult ar)
        {
            SendRequestDelegate handler = (SendRequestDelegate)ar.AsyncState;

            OnResponse(handler.EndInvoke(ar));
        }

        /// <summary>
        /// Works like SendRequestCallback, for the overload that stamps a request ID on the
        /// response.
        /// </summary>
        private void SendRequestWithIdCallback(IAsyncResult ar)
        {
            SendRequestWithIdDelegate handler = (SendRequestWithIdDelegate)ar.AsyncState;

            OnResponse(handler.EndInvoke(ar));
        }

        /// <summary>
        /// Session event handler, called by the API for events not routed to a private queue. It
        /// runs under _locker and turns any exception into a logged OnApiV3ErrorResponse.
        /// </summary>
        private void ProcessEvent(Event eventObj, Session session)
        {
            lock(_locker)
            {
                try
                {
                    switch (eventObj.Type)
                    {
                        case Event.EventType.SUBSCRIPTION_STATUS:
                        {
                            // Status messages are first checked for field or subscription errors,
                            // then handed, like data events, to every registered subscription
                            // request. Events are not matched to requests by correlation ID, so
                            // each request's CreateResponse sees every subscription event.
                            this.processRequestStatusEvent(eventObj, session);
                            for(var i = 0; i < _subscriptionRequests.Count; i++)
                            {
                                this.OnResponse(_subscriptionRequests[i].CreateResponse(eventObj, session));
                            }
                            break;
                        }
                        case Event.EventType.SUBSCRIPTION_DATA:
                        {
                            for(var i = 0; i < _subscriptionRequests.Count; i++)
                            {
                                this.OnResponse(_subscriptionRequests[i].CreateResponse(eventObj, session));
                            }
                            break;
                        }
                        default:
                        {
                            this.processMiscEvents(eventObj, session);
                            break;
                        }
                    }
                }
                catch(Exception ex)
                {
                    LoggerFacade.SafeWrite(TraceLevel.Error, ex.Message, ex);
                    _lastError = ex.Message;
                    this.OnErrorResponse(_lastError, ex);
                }
            }
        }

        /// <summary>
        /// Handles session and service admin messages. Message types it does not recognise are only
        /// logged at Info level.
        /// </summary>
        private void processMiscEvents(Event eventObj, Session session)
        {
            foreach(Message message in eventObj.GetMessages())
            {
                switch(message.MessageType.ToString())
                {
                    case "SessionStarted":
                    {
                        // Keeps the flag in step with the API when the session reports starting
                        // outside CreateSession's blocking Start.
                        _isSessionStarted = true;
                        break;
                    }
                    case "SessionTerminated":
                    case "SessionStopped":
                        {
                            _isSessionStarted = false;
                            ResetServiceMapper();
                            break;
                        }
                    case "ServiceOpened":
                    {
                        // The opened service's name marks its map entry open.
                        // UpdateServiceStatusMapper ignores names that are not among the six
                        // seeded keys.
                        UpdateServiceStatusMapper(message.GetElement("serviceName").GetValue().ToString());
                        break;
                    }
                    case "RequestFailure":
                    {
                        Element reason = message.GetElement(REASON);
                        string err = "Error: Source-" + reason.GetElementAsString(SOURCE)
                                + ", Code-" + reason.GetElementAsString(ERROR_CODE)
                                + ", category-" + reason.GetElementAsString(CATEGORY)
                                + ", desc-" + reason.GetElementAsString(DESCRIPTION);
                        _lastError = err;
                        this.OnErrorResponse(_lastError, null);
                        break;
                    }
                    default:
                    {
                        LoggerFacade.SafeWrite(TraceLevel.Info, string.Format("Event type {0} returned with the message {1}", eventObj.Type, message.MessageType.ToString()));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only seeded keys are updated, so the map never grows beyond the six known services.
        /// </summary>
        private void UpdateServiceStatusMapper(string serviceName)
        {
            if(_serviceStatusMapper.ContainsKey(serviceName))
            {
                _serviceStatusMapper[serviceName] = true;
            }
        }

        /// <summary>
        /// This method is used to process the subscription request.
        /// </summary>
        /// <param name="eventObj">Session event object.</param>
        /// <param name="session">API V3.0 session object.</param>
        private void processRequestStatusEvent(Event eventObj, Session session)
        {
            foreach(Message message in eventObj.GetMessages())
            {
                // The cast requires each correlation ID to wrap a Guid, as every ID created in
                // this class does.
                Guid guid = (System.Guid)message.CorrelationID.Object;
                if (message.MessageType.Equals(Name.GetName("SubscriptionStarted")))
                {
                    try
                    {
                        // Field-level exceptions on a started subscription are only stored in
                        // _lastError. With several exceptions the last description wins, and the
                        // subscription is not treated as failed.
                        if (message.HasElement(EXCEPTIONS))
                        {
                            Element fieldExceptions = message.GetElement(EXCEPTIONS);
                            for (int i = 0; i < fieldExceptions.NumValues; ++i)
                            {
                                Element fieldException = fieldExceptions.GetValueAsElement(i);
                                String fieldId = fieldException.GetElementAsString(FIELD_ID);
                                Element reason = fieldException.GetElement(REASON);
                                _lastError = reason.GetElementAsString(DESCRIPTION);
                            }
                        }
                        // A SubscriptionStarted message needs no further checks, so the loop moves
                        // on to the next message.
                        continue;
                    }
                    catch (Exception e)
                    {
                        _lastError = "Error: " + e.Message;
                        LoggerFacade.SafeWrite(TraceLevel.Error, _lastError, e);
                        continue;
                    }
                }

                // A failed subscription stores its reason's description in _lastError; no error
                // event is raised here.
                if (message.MessageType.Equals(Name.GetName("SubscriptionFailure")) && message.HasElement(REASON))
                {
                    var err = message.GetElement(REASON).GetElementAsString(DESCRIPTION);

                    _lastError = err;
                }
            }
        }

        /// <summary>
        /// This method initiates the subscription request operation for given arguments.
        /// </summary>
        /// <param name="request">Subscription request.</param>
        /// <param name="argumentsList">List of request arguments to be subscribed.</param>
        public void Subscribe(SubscriptionRequest request, List<IRequestArguments> argumentsList)
        {
            // If the session or service cannot be opened, the call returns without subscribing.
            // OpenService or CreateSession has already raised the failure.
            if (!this.OpenService(request.ServiceUri))
            {
                return;
            }

            CorrelationID cID = new CorrelationID(Guid.NewGuid());

            // One request entry is built for each argument set, each with a fresh Guid-based
            // correlation ID.
            for(var i = 0; i < argumentsList.Count; i++)
            {
                request.CreateRequest(_session, argumentsList[i], cID);
                cID = new CorrelationID(Guid.NewGuid());
            }
            
            // The request is registered before Subscribe is called, so ProcessEvent can deliver
            // events that arrive at once. The IDs tracked are whatever request.CorrelationIDs
            // holds after the loop.
            lock (_locker)
            {
                _subscriptions.AddRange(request.CorrelationIDs);
                _subscriptionRequests.Add(request);
            }
            request.Subscribe(_session);
        }

        /// <summary>
        /// Same flow as the overload above, for technical analysis requests.
        /// </summary>
        public void Subscribe(TechnicalAnalysisRequest request, List<IRequestArguments> argumentsList)
        {
            if (!this.OpenService(request.ServiceUri))
            {
                return;
            }

            CorrelationID cID = new CorrelationID(Guid.NewGuid());

            for (var i = 0; i < argumentsList.Count; i++)
            {
                request.CreateRequest(_session, argumentsList[i], cID);
                cID = new CorrelationID(Guid.NewGuid());
            }

            lock (_locker)
            {
                _subscriptions.AddRange(request.CorrelationIDs);
                _subscriptionRequests.Add(request);
            }
            request.Subscribe(_session);
        }

        public void Dispose()
        {
            try
            {
                // Stopping the session can block, so it is queued on the thread pool and Dispose
                // returns without waiting. The callback then clears the session reference.
                WaitCallback callBack = new WaitCallback((object notUsed) =>
                {
                    try
                    {
                        _session.Stop();
                        _isSessionStarted = false;
                        _session = null;
                    }
                    catch (Exception e)
                    {
                        LoggerFacade.SafeWrite(TraceLevel.Error, "Failed to async dispose APIV3Adaptor session.", e);
                    }
                });

                // With a session present, every tracked subscription and request is cancelled and
                // all three lists are cleared before the stop is queued.
                if (_session != null)
                {
                    for (int i = 0; i < _subscriptions.Count; i++)
                    {
                        _session.Cancel(_subscriptions[i]);
                    }
                    for (int i = 0; i < _correlationIDs.Count; i++)
                    {
                        _session.Cancel(_correlationIDs[i]);
                    }
                    _subscriptions.Clear();
                    _correlationIDs.Clear();
                    _subscriptionRequests.Clear();
                    ThreadPool.QueueUserWorkItem(callBack);
                }

                // Services are marked closed at once, before the queued stop has run.
                ResetServiceMapper();
            }
            catch (Exception e)
            {
                // On failure the adaptor is still marked stopped, so a later call creates a new
                // session.
                _isSessionStarted = false;
                ResetServiceMapper();
                LoggerFacade.SafeWrite(TraceLevel.Error, "Failed to dispose APIV3Adaptor session.", e);
            }
        }


        /// <summary>
        /// Cancels every tracked subscription and in-flight request, but only on a started session.
        /// The lists are cleared in every case, so ProcessEvent no longer dispatches to the removed
        /// subscription requests. The session itself stays open for further calls.
        /// </summary>
        public void Cancel()
        {
            try
            {
                if (_session != null
                    && this._isSessionStarted)
                {
                    for (int i = 0; i < _subscriptions.Count; i++)
                    {
                        _session.Cancel(_subscriptions[i]);
                    }

                    for (int i = 0; i < _correlationIDs.Count; i++)
                    {
                        _session.Cancel(_correlationIDs[i]);
                    }
                }

                _subscriptions.Clear();
                _correlationIDs.Clear();
                _subscriptionRequests.Clear();
            }
            catch (Exception e)
            {
                LoggerFacade.SafeWrite(TraceLevel.Error, "Failed to Cancel flying requests", e);
            }
        }

        /// <summary>
        /// This method is used to send the request and return the response synchronously.
        /// </summary>
        /// <param name="requestType">API3.0 request</param>
        /// <param name="arguments">Request arguments.</param>
        /// <returns>Single API3.0 response for the request arguments.</returns>
        public IApiV3Response SendRequest(IApiV3Request requestType, IRequestArguments arguments)
        {
            CorrelationID requestId = null;
            Request request = null;

            try
            {
                // Returns null when the session or service is unavailable, when the wait times
                // out, or when any exception is thrown; exceptions are also logged.
                if (!this.OpenService(requestType.ServiceUri))
                {
                    return null;
                }

                // More than 25 fields, for example 26, goes through SendSplitRequests; exactly 25
                // still goes as one request.
                if (arguments.Fields.Count > MAXIMUM_NUMBER_OF_FIELDS)
                {
                    return this.SendSplitRequests(requestType, arguments);
                }

                requestId = new CorrelationID(Guid.NewGuid());
                // The ID is recorded under _locker before sending, so Cancel or Dispose can cancel
                // it during the wait.
                lock (_locker)
                    _correlationIDs.Add(requestId);
                request = requestType.CreateRequest(_session, arguments, requestId);

                return this.GetResponse(requestType, requestId, request, null);
            }
            catch (Exception e)
            {
                LoggerFacade.SafeWrite(TraceLevel.Error, "APIV3Adaptor Failed to send the request", e);
                return null;
            }
        }

        /// <summary>
        /// This method is used to send the request and return the single API3.0 response for given request arguments synchronously.
        /// </summary>
        /// <param name="requestType">API3.0 request</param>
        /// <param name="arguments">Request arguments.</param>
        /// <param name="requestId">Request id to track.</param>
        /// <returns>Single API3.0 response for the request arguments.</returns>
        public IApiV3Response SendRequest(IApiV3Request requestType, IRequestArguments arguments, string requestId)
        {
            CorrelationID cId = null;
            Request request = null;
            IApiV3Response response = null;

            try
            {
                if (!this.OpenService(requestType.ServiceUri))
                {
                    return null;
                }

                // The caller's requestId is stamped on the returned response so asynchronous
                // callers can match replies to requests.
                if (arguments.Fields.Count > MAXIMUM_NUMBER_OF_FIELDS)
                {
                    response = this.SendSplitRequests(requestType, arguments);
                    response.RequestId = requestId;
                    return response;
                }


                cId = new CorrelationID(Guid.NewGuid());
                lock (_locker)
                    _correlationIDs.Add(cId);

                request = requestType.CreateRequest(_session, arguments, cId);

                response = this.GetResponse(requestType, cId, request, null);

                // A timed-out or failed request returns null and carries no request ID.
                if (response != null)
                {
                    response.RequestId = requestId;
                }

                return response;
            }
            catch (Exception e)
            {
                LoggerFacade.SafeWrite(TraceLevel.Error, "APIV3Adaptor Failed to send the request", e);
                return null;
            }
        }

        /// <summary>
        /// This method tries to send the metering data to backend.
        /// </summary>
        /// <param name="meteringTail">Metering tail to be send as part of request to Bloomberg backend.</param>
        /// <returns>True if send is successful, false otherwise.</returns>
        public bool SendMetering(string meteringTail)
        {
            // Returns true when the ping is disabled or was sent. Returns false when the service
            // or the ping request could not be created.
            return SendMeteringTail(meteringTail);
        }

        /// <summary>
        /// Initiates the thread to send the request and get one API3.0 response asynchronously.
        /// </summary>
        /// <param name="requestType">API3.0 request</param>
        /// <param name="arguments">API3.0 request arguments</param>
        public void BeginSendRequest(IApiV3Request requestType, IRequestArguments arguments)
        {
            // Runs SendRequest on a thread-pool thread through the delegate's BeginInvoke. Callers
            // receive the result only through OnApiV3Response or OnApiV3ErrorResponse, via
            // SendRequestCallback.
            SendRequestDelegate handler = new SendRequestDelegate(this.SendRequest);
            AsyncCallback callback = new AsyncCallback(this.SendRequestCallback);

            handler.BeginInvoke(requestType, arguments, callback, handler);
        }


        /// <summary>
        /// Initiates the thread to send the request and get one API3.0 response asynchronously.
        /// </summary>
        /// <param name="requestType">API3.0 request</param>
        /// <param name="arguments">API3.0 request arguments</param>
        /// <param name="requestId">id to track</param>
        public void BeginSendRequest(IApiV3Request requestType, IRequestArguments arguments, string requestId)
        {
            // Same as the overload above, with requestId carried onto the response so listeners
            // can match it.
            SendRequestWithIdDelegate handler = new SendRequestWithIdDelegate(this.SendRequest);
            AsyncCallback callback = new AsyncCallback(this.SendRequestWithIdCallback);            

            handler.BeginInvoke(requestType, arguments, requestId, callback, handler);
        }

        public delegate void OnApiV3ErrorResponseDelegate(object sender, OnApiV3ErrorResponseEventArg e);

        public delegate void OnApiV3ResponseDelegate(object sender, OnApiV3ResponseEventArg e);

        /// <summary>
        /// Raised for each non-error response from asynchronous requests and subscriptions, while
        /// _locker is held.
        /// </summary>
        public event OnApiV3ResponseDelegate OnApiV3Response;

        /// <summary>
        /// Raised for error responses and for session, service, request and event-processing
        /// failures. The exception it carries may be null.
        /// </summary>
        public event OnApiV3ErrorResponseDelegate OnApiV3ErrorResponse;

        private delegate IApiV3Response SendRequestDelegate(IApiV3Request requestType, IRequestArguments arguments);
        
        private delegate IApiV3Response SendRequestWithIdDelegate(IApiV3Request requestType, IRequestArguments arguments, string id);

        /// <summary>
        /// Guards session creation, the service map, additions to the tracking lists and response
        /// dispatch. It is re-entrant, so ProcessEvent can call OnResponse while holding it.
        /// </summary>
        private object _locker = new object();
    }
}
