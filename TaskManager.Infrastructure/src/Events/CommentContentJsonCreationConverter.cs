/*
 * Deserializes a comment's content. It buffers the full JSON token and maps its ContentType string
 * to one of three concrete content classes. The base creation converter then instantiates that
 * class through Create and populates it from the buffered token. A null token yields null, and a
 * missing or unrecognised ContentType throws ArgumentException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using TaskManager.Domain.Issues.Comments;

namespace TaskManager.Infrastructure.Events
{
    public class CommentContentJsonCreationConverter : CustomCreationConverter<CommentContent>
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonValue = JToken.ReadFrom(reader);
            if (jsonValue.Type == JTokenType.Null)
            {
                return null;
            }

            var contentTypeProperty = jsonValue["ContentType"];
            if (contentTypeProperty == null)
            {
                throw new ArgumentException("Missing ContentType");
            }

            var contentType = contentTypeProperty.Value<string>();

            Type concreteContentType = objectType;
            // Matching is exact and case-sensitive, so "text" falls to the default branch and
            // throws. The initial objectType value therefore never leaves the switch.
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
                    throw new ArgumentException($"Unknown ContentType '{contentType}'");
            }

            // The original reader has already been consumed into jsonValue, so a new reader over
            // that token is handed to the base.
            return base.ReadJson(jsonValue.CreateReader(), concreteContentType, existingValue, serializer);
        }

        /// <summary>
        /// Only the three types chosen in ReadJson are accepted, and any other requested type
        /// throws. Adding a content kind means adding it here and in the switch.
        /// </summary>
        public override CommentContent Create(Type objectType)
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
