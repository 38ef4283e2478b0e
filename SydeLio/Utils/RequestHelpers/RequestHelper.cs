/*
 * Picks request templates by firmware feature checks and builds per-frame copies of a template for
 * bulk sends. CloneRequest either appends frame data to the template command or wraps it as a
 * pass-through frame, and keeps the template's receive settings. GetBulkIdenticalRequests applies
 * CloneRequest to each frame in list order and wraps the results in a RequestsBuffer under one
 * message type. IsValidOneRequestBulk then judges one response against its request.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SydeLio.Models;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Helpers;
using SydeLio.Utils.Requests;

namespace SydeLio.Utils.RequestHelpers
{
    public static class RequestHelper
    {
        [SuppressMessage("ReSharper", "InvertIf")]
        public static RequestModel LiveRequest
        {
            get
            {
                // Firmware without the VehStatusV4 feature falls back to the V01 status request.
                if (!FirmwareVersionUtils.IsFeatureCompatible("VehStatusV4"))
                    return Request.VehStatusV01;
                return Request.VehStatusV04;
            }
        }

        public static RequestModel DisplaySettingsRead
        {
            get
            {
                if (!FirmwareVersionUtils.IsFeatureCompatible("DisplaySettingsFirmware"))
                    return Request.DisplaySettingsId05V01Read.Clone();
                return Request.DisplaySettingsId29Read.Clone();
            }
        }

        public static RequestModel DisplaySettingsWrite
        {
            get
            {
                if (!FirmwareVersionUtils.IsFeatureCompatible("DisplaySettingsFirmware"))
                    return Request.DisplaySettingsId05V01Write.Clone();
                return Request.DisplaySettingsId29V01Write.Clone();
            }
        }

        public static RequestModel CloneRequest(this RequestModel requestModel, byte[] frameData, bool isForward = false)
        {
            byte[] frameRequest;
            // Forwarded frames are built from frameData alone, so the template command is not used
            // as a prefix.
            if (isForward)
                frameRequest = FrameHelper.GetPassThroughFrame(frameData);
            else
                frameRequest = Extension.ConcatArrays(requestModel.Command, frameData);

            var cloneRequest = new RequestModel
            {
                AddCrc = requestModel.AddCrc,
                Command = frameRequest,
                ReceiveLength = requestModel.ReceiveLength,
                MessageType = requestModel.MessageType,
                ReceiveTimeout = requestModel.ReceiveTimeout,
                DynamicLength = requestModel.DynamicLength
            };

            if (requestModel == Request.ForwardAsiRead || requestModel == Request.ForwardAsiReadFileSlice)
            {
                // Bytes 4 and 5 of the frame hold a big-endian count: for example, 0x01,0x02 gives
                // 258 and a receive length of 5 + 516 = 521. Frames shorter than six bytes throw
                // here.
                var bytesLength = frameData[4] * 256 + frameData[5];
                cloneRequest.ReceiveLength = 5 + 2 * bytesLength;
            }

            return cloneRequest;
        }

        public static RequestsBuffer GetBulkIdenticalRequests(string bulkMessageType, RequestModel requestModel,
            List<byte[]> frames, bool isForward = false)
        {
            var requests = new List<RequestModel>();

            foreach (var frame in frames)
            {
                requests.Add(CloneRequest(requestModel, frame, isForward));
            }

            return new RequestsBuffer(bulkMessageType, requests.ToArray());
        }

        public static bool IsValidOneRequestBulk(RequestModel request, RequestResult requestResult, string bulkMessageType)
        {
            var validResponse = true;

            if (request.Extractor != null)
            {
                // Received is set before IsValid is read, so the check sees this response.
                request.Extractor.Received = requestResult.ReceiveBytes;
                validResponse = request.Extractor.IsValid;
            }

            // For this bulk type, an exact match with ResponseOk replaces the extractor's verdict.
            if (bulkMessageType == "BafangSwitchModeBulkWrite")
                validResponse = request.ResponseOk.EqualsTo(requestResult.ReceiveBytes);

            // Runs last, so a response shorter than expected fails whatever the checks above
            // decided.
            if (request.ReceiveLength > requestResult.ReceiveBytes.Length)
                validResponse = false;

            return validResponse;
        }
    }
}
