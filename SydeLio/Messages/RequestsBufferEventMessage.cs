/*
 * Request message that pairs an event name with a RequestsBuffer. The single-request constructor
 * wraps the request in a one-element array.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using SydeLio.Models;

namespace SydeLio.Messages
{
    public class RequestsBufferEventMessage : RequestMessage<string>
    {
        public string Event { get; }
        public RequestsBuffer Requests { get; }

        public RequestsBufferEventMessage(string evt, RequestsBuffer _requests)
        {
            Event = evt;
            Requests = _requests;
        }

        public RequestsBufferEventMessage(string evt, RequestModel req)
            : this (evt, new RequestsBuffer(new RequestModel[] { req }))
        {
        }
    }
}
