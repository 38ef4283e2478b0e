/*
 * Groups several requests that are sent as one batch, along with retry and stop-after-error
 * settings, a loading message and an optional action that receives the task and the buffer.
 * Completion is tracked by a counter that callers raise through IncreaseCompletedRequests.
 * IsCompleted compares that counter with Models.Count, so adding models afterwards makes a
 * finished buffer incomplete again.
 */
using SydeLio.Tasks;
using System;
using System.Collections.Generic;

namespace SydeLio.Models
{
    public class RequestsBuffer
    {
        private int CompletedRequests = 0;
        public string MessageType { get; set; }
        public List<RequestModel> Models = new List<RequestModel>();
        public string LoadingMessage { get; set; } = "Write configuration...";
        public bool ShowLoading { get; set; } = true;
        public int RetriesNumber { get; set; } = 1;
        public bool StopAfterFirstError { get; set; } = true;
        public Action<CommunicationTask, RequestsBuffer> PostAction { get; set; }
        /// <summary>
        /// Nothing here resets the counter. Exact equality is required, so counting past
        /// Models.Count also makes IsCompleted false.
        /// </summary>
        public bool IsCompleted { get => Models.Count == CompletedRequests; }
        public void IncreaseCompletedRequests()
        {
            CompletedRequests++;
        }
        public string HowManyCompleted { get => $"{CompletedRequests}/{Models.Count}"; }

        public RequestsBuffer()
        {
        }
        public RequestsBuffer(params RequestModel[] messages)
        {
            // A null params array leaves Models empty. Example: new RequestsBuffer(a, b) reports
            // HowManyCompleted as "0/2".
            if (messages != null) 
            {
                foreach (RequestModel req in messages)
                {
                    this.Models.Add(req);
                }
            }
        }

        public RequestsBuffer(string bulkMessageType, RequestModel[] messages): this(messages)
        {
            MessageType = bulkMessageType;
        }

        public override string ToString()
        {
            // Each message type is followed by a comma, and the trailing comma is kept.
            var str = $"RequestsBuffer {MessageType}[{Models.Count}]=";

            foreach (var m in Models)
            {
                str += $"{m.MessageType},";
            }

            return str;
        }
    }
}
