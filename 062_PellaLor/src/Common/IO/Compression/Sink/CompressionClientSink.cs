using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace PellaLor.Common.IO.Compression.Sink
{
    /// <summary>
    /// Client channel sink that compresses each serialized request and names the compression in the
    /// request's transport headers; an answer is uncompressed as its own headers say, so a server
    /// without the compression sink is answered in plain form.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class CompressionClientSink : IClientChannelSink
    {
        /// <summary>
        /// The transport header that carries the compression of a message: "yes" for Zip, "LZ4" for
        /// LZ4 (read back by <see cref="CompressionHelper.ConvertCompressionType"/>).
        /// </summary>
        internal const string CompressionHeaderName = "X-Compress";

        private readonly IClientChannelSink _nextSink;
        private readonly CompressionTypeEnum _compressionType;
        private readonly string _compressionHeaderValue;

        internal CompressionClientSink(IClientChannelSink nextSink, CompressionTypeEnum compressionType)
        {
            _nextSink = nextSink;
            _compressionType = compressionType;
            _compressionHeaderValue = GetCompressionHeaderValue(compressionType);
        }

        /// <summary>
        /// The header value of a compression, or null for one that the sink does not do: such
        /// requests go out as they are.
        /// </summary>
        internal static string GetCompressionHeaderValue(CompressionTypeEnum compressionType)
        {
            switch (compressionType)
            {
                case CompressionTypeEnum.Zip:
                    return "yes";
                case CompressionTypeEnum.LZ4:
                    return "LZ4";
                default:
                    return null;
            }
        }

        private Stream CompressRequest(ITransportHeaders requestHeaders, Stream requestStream)
        {
            if (_compressionHeaderValue == null)
            {
                return requestStream;
            }

            requestHeaders[CompressionHeaderName] = _compressionHeaderValue;
            return CompressionHelper.GetCompressedStreamCopy(requestStream, _compressionType);
        }

        private static Stream UncompressResponse(ITransportHeaders responseHeaders, Stream responseStream)
        {
            CompressionTypeEnum compressionType = CompressionHelper.ConvertCompressionType(responseHeaders[CompressionHeaderName] as string);
            if (compressionType == CompressionTypeEnum.None)
            {
                return responseStream;
            }

            return CompressionHelper.GetUncompressedStreamCopy(responseStream, compressionType);
        }

        #region IClientChannelSink Members

        public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            requestStream = CompressRequest(requestHeaders, requestStream);
            _nextSink.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
            responseStream = UncompressResponse(responseHeaders, responseStream);
        }

        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            stream = CompressRequest(headers, stream);
            sinkStack.Push(this, null);
            _nextSink.AsyncProcessRequest(sinkStack, msg, headers, stream);
        }

        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
        {
            stream = UncompressResponse(headers, stream);
            sinkStack.AsyncProcessResponse(headers, stream);
        }

        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
        {
            // The whole request is needed to compress it, so no stream is handed out in advance.
            return null;
        }

        public IClientChannelSink NextChannelSink
        {
            get { return _nextSink; }
        }

        public IDictionary Properties
        {
            get { return null; }
        }

        #endregion
    }
}
