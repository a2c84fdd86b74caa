/*
 * Maps one ONVIF search result to a SequenceBoundary. The recording and track tokens form the key,
 * and the result time is converted to UTC. The IsDataPresent simple item inside the event's XML
 * message decides whether the boundary starts a sequence (true) or ends it (false). Every
 * validation and parse failure is raised as ArgumentException, including deserializer errors,
 * which lets callers skip results that are not recording boundaries.
 */
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    using System;
    using System.Linq;

    using Lantedor.DeviceIntegration.Protocol.Onvif;
    using Lantedor.DeviceIntegration.Protocol.Onvif.Rules;
    using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;
    using Logging;

    internal static class FindEventResultToBoundaryExtensions
    {
        private static readonly IXmlDeserializer<Message> s_deserializer = new XmlDeserializer<Message>();

        public static SequenceBoundary ConvertToSequenceBoundary(this FindEventResult findEventResult)
        {
            // Tokens are checked first, so a result with missing tokens is rejected before its
            // message is deserialized.
            var sequenceKey = GetSequenceKey(findEventResult);
            // ToUniversalTime leaves a Utc value unchanged and treats Local or Unspecified values
            // as local time, so all boundaries share one time basis.
            var time = findEventResult.Time.ToUniversalTime();
            var isStartSequence = IsStartSequence(findEventResult);

            return new SequenceBoundary(
                sequenceKey,
                time,
                isStartSequence);
        }

        private static SequenceKey GetSequenceKey(FindEventResult findEventResult)
        {
            ThrowIfMissingTokens(findEventResult);

            var recordingToken = new RecordingToken(findEventResult.RecordingToken);
            var trackToken = new TrackToken(findEventResult.TrackToken);

            return new SequenceKey(recordingToken, trackToken);
        }

        private static bool IsStartSequence(FindEventResult findEventResult)
        {
            var eventMessage = GetEventMessage(findEventResult);

            return IsDataPresent(eventMessage);
        }

        private static Message GetEventMessage(FindEventResult findEventResult)
        {
            ThrowIfMissingMessage(findEventResult);

            try
            {
                return s_deserializer.Deserialize(findEventResult.Event.Message.OuterXml);
            }
            catch (Exception e)
            {
                // Wrapping any deserializer failure keeps the single ArgumentException contract
                // the batch caller relies on, with the original error kept as the inner exception.
                throw new ArgumentException("Message could not be deserialized", e);
            }
        }

        private static bool IsDataPresent(Message eventMessage)
        {
            var isDataPresentSimpleItemEnumerable = GetIsDataPresentSimpleItemEnumerable(eventMessage);

            // Zero matches and duplicates are both rejected; for example, a message carrying two
            // IsDataPresent items fails rather than picking one of them.
            if (isDataPresentSimpleItemEnumerable.Count() != 1)
            {
                throw new ArgumentException($"Expected to find exactly 1 IsDataPresent but found {isDataPresentSimpleItemEnumerable.Count()}");
            }

            return ParseIsDataPresentSimpleItem(isDataPresentSimpleItemEnumerable.First());
        }

        private static System.Collections.Generic.IEnumerable<ItemListSimpleItem> GetIsDataPresentSimpleItemEnumerable(
            Message eventMessage)
        {
            ThrowIfMissingSimpleItems(eventMessage);

            return eventMessage
                .Data
                .SimpleItem
                .Where(s => s?.Name?.Equals("IsDataPresent", System.StringComparison.InvariantCultureIgnoreCase) ?? false);
        }

        private static bool ParseIsDataPresentSimpleItem(ItemListSimpleItem isDataPresentSimpleItem)
        {
            // bool.TryParse accepts "true" and "false" in any letter case and with surrounding
            // whitespace; the fallbacks below add the numeric forms "1" and "0", which must match
            // exactly.
            var isDataPresenceSucceeded = bool.TryParse(isDataPresentSimpleItem.Value, out var isDataPresent);

            if (!isDataPresenceSucceeded)
            {
                if (isDataPresentSimpleItem.Value == "1")
                {
                    isDataPresent = true;
                }
                else if (isDataPresentSimpleItem.Value == "0")
                {
                    isDataPresent = false;
                }
                else
                {
                    throw new ArgumentException("IsDataPresent has invalid value: " + isDataPresentSimpleItem.Value);
                }
            }

            return isDataPresent;
        }

        private static void ThrowIfMissingTokens(FindEventResult findEventResult)
        {
            if (string.IsNullOrEmpty(findEventResult.RecordingToken))
            {
                throw new ArgumentException("FindEventResult.RecordingToken is null or empty.");
            }

            if (string.IsNullOrEmpty(findEventResult.TrackToken))
            {
                throw new ArgumentException("FindEventResult.TrackToken is null or empty.");
            }
        }

        private static void ThrowIfMissingMessage(FindEventResult findEventResult)
        {
            // Only a null OuterXml is caught here; an empty or malformed message is left to the
            // deserializer.
            if (findEventResult?.Event?.Message?.OuterXml == null)
            {
                throw new ArgumentException($"Provided FindEventResult didn't contain a Event.Message.");
            }
        }

        private static void ThrowIfMissingSimpleItems(Message eventMessage)
        {
            if (eventMessage?.Data?.SimpleItem == null)
            {
                throw new ArgumentException($"Provided Message didn't contain Data.SimpleItem.");
            }
        }
    }
}
