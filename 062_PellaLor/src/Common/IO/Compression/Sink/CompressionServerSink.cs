using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace PellaLor.Common.IO.Compression.Sink
{
    /// <summary>
    /// Server channel sink that uncompresses a request compressed by a <see cref="CompressionClientSink"/>
    /// and compresses the answer the same way; a plain request is answered in plain form.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class CompressionServerSink : IServerChannelSink
    {
        private readonly IServerChannelSink _nextSink;

        internal CompressionServerSink(IServerChannelSink nextSink)
        {
            _nextSink = nextSink;
        }

        private static Stream CompressResponse(CompressionTypeEnum compressionType, ref ITransportHeaders responseHeaders, Stream responseStream)
        {
            if (compressionType == CompressionTypeEnum.None || responseStream == null)
            {
                return responseStream;
            }

            if (responseHeaders == null)
            {
                responseHeaders = new TransportHeaders();
            }
            responseHeaders[CompressionClientSink.CompressionHeaderName] = CompressionClientSink.GetCompressionHeaderValue(compressionType);
            return CompressionHelper.GetCompressedStreamCopy(responseStream, compressionType);
        }

        #region IServerChannelSink Members

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            CompressionTypeEnum compressionType = CompressionHelper.ConvertCompressionType(requestHeaders[CompressionClientSink.CompressionHeaderName] as string);
            if (compressionType != CompressionTypeEnum.None)
            {
                requestStream = CompressionHelper.GetUncompressedStreamCopy(requestStream, compressionType);
            }

            // The compression is kept on the stack for an answer that comes later (AsyncProcessResponse).
            sinkStack.Push(this, compressionType);
            ServerProcessing processing = _nextSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
            if (processing == ServerProcessing.Complete)
            {
                responseStream = CompressResponse(compressionType, ref responseHeaders, responseStream);
            }

            return processing;
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            stream = CompressResponse((CompressionTypeEnum)state, ref headers, stream);
            sinkStack.AsyncProcessResponse(msg, headers, stream);
        }

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
        {
            // The whole answer is needed to compress it, so no stream is handed out in advance.
            return null;
        }

        public IServerChannelSink NextChannelSink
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
