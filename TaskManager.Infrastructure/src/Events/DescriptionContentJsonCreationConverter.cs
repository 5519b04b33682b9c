/*
 * Deserializes description content by buffering the JSON token and reading its ContentType string.
 * "Text", "Recording" or "Transcription" is mapped to the matching content class, which the base
 * creation converter instantiates through Create and populates. A null token returns null, and a
 * missing ContentType or an unlisted value throws ArgumentException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.Events
{
    public class DescriptionContentJsonCreationConverter : CustomCreationConverter<DescriptionContent>
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonValue = JToken.ReadFrom(reader);
            if (jsonValue.Type == JTokenType.Null)
            {
                return null;
            }

            var contentTypeProperty = jsonValue["ContentType"];
            // A missing property indexes to null and is rejected before any type is chosen.
            if (contentTypeProperty == null)
            {
                throw new ArgumentException("Missing ContentType");
            }

            var contentType = contentTypeProperty.Value<string>();

            Type concreteContentType = objectType;
            // Comparison is ordinal and case-sensitive. The default branch throws, so
            // concreteContentType is always reassigned when the switch completes.
            switch (contentType)
            {
                case "Text":
                    concreteContentType = typeof(TextContent);
                    break;
                case "Recording":
                    concreteContentType = typeof(RecordingContent);
                    break;
                case "Transcription":
                    concreteContentType = typeof(TranscriptionContent);
                    break;

                default:
                    throw new ArgumentException("Unknown ContentType '" + contentType + "'");
            }

            // jsonValue.CreateReader replays the already-consumed token for the base population
            // step.
            return base.ReadJson(jsonValue.CreateReader(), concreteContentType, existingValue, serializer);
        }

        /// <summary>
        /// Create must recognise every type the switch can choose. Adding a content kind means
        /// adding it in both places.
        /// </summary>
        public override DescriptionContent Create(Type objectType)
        {
            if (objectType == typeof(TextContent))
            {
                return new TextContent();
            }
            if (objectType == typeof(RecordingContent))
            {
                return new RecordingContent();
            }
            if (objectType == typeof(TranscriptionContent))
            {
                return new TranscriptionContent();
            }

            throw new ArgumentException($"Unknown type '{objectType}'");
        }
    }
}
