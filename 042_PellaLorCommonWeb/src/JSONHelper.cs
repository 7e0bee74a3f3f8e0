using PellaLor.Common.Net.Http;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web
{
    /// <summary>
    /// Reads and writes JSON through the request's input stream and output stream.
    /// The request's own reading and writing can be called on its context too (handlerContext.OutputJSON(data),
    /// handlerContext.FromJSON&lt;T&gt;()), as the Mail Gateway site's domain web methods do.
    /// </summary>
    public static class JSONHelper
    {
        public static HttpErrorCodeEnum OutputJSON<TDATA>(this RequestHandlerContext handlerContext, TDATA obj)
        {
            // Writes directly to the response stream, using the language of the request.
            JSONSerializerConfiguration.Serialize(obj, handlerContext.Response.OutputStream, true, handlerContext.LanguageID);
            return HttpErrorCodeEnum.OK;
        }

        public static HttpErrorCodeEnum OutputJSON(RequestHandlerContext handlerContext, JsonSerializerFunc serializerFunc)
        {
            JSONSerializerConfiguration.Serialize(serializerFunc, handlerContext.Response.OutputStream, true, handlerContext.LanguageID);
            return HttpErrorCodeEnum.OK;
        }

        public static TDATA FromJSON<TDATA>(this RequestHandlerContext handlerContext) where TDATA : new()
        {
            // Reads the whole request body as JSON into a new TDATA.
            return JSONSerializerConfiguration.Deserialize<TDATA>(handlerContext.Request.InputStream, true);
        }

        public static TDATA FromJSON<TDATA>(string json) where TDATA : new()
        {
            return JSONSerializerConfiguration.Deserialize<TDATA>(json, true);
        }

        public static void FromJSON<TDATA>(RequestHandlerContext handlerContext, TDATA obj) where TDATA : IJSONReadableObject
        {
            // Fills an existing object instead of creating a new one.
            JSONSerializerConfiguration.Deserialize(obj, handlerContext.Request.InputStream, true);
        }
    }
}
