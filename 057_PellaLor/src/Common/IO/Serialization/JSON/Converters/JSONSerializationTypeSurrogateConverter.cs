/*
 * A JSON converter whose only member is one static list of type surrogates, shared by every
 * instance.
 */
using System.Collections.Generic;

namespace PellaLor.Common.IO.Serialization.JSON.Converters
{
    public sealed class JSONSerializationTypeSurrogateConverter: JsonConverter
    {
        internal static List<IJSONSerializationTypeSurrogate> TypeSurrogates = new List<IJSONSerializationTypeSurrogate>(); 
    }
}
