using System.Collections;
using System.Runtime.Remoting.Channels;

namespace PellaLor.Common.IO.Compression.Sink
{
    /// <summary>
    /// Puts a <see cref="CompressionClientSink"/> after the binary formatter of a client channel, so the
    /// serialized requests are compressed before they reach the transport.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class CompressionClientSinkProvider : IClientChannelSinkProvider
    {
        private readonly CompressionTypeEnum _compressionType;
        private IClientChannelSinkProvider _nextProvider;

        /// <summary>
        /// The compression is taken from the "CompressionType" property; without one the channel
        /// uses Zip, the compression of the clients that name none.
        /// </summary>
        /// <param name="properties">The channel's properties</param>
        /// <param name="providerData">Not used</param>
        public CompressionClientSinkProvider(IDictionary properties, ICollection providerData)
        {
            _compressionType = CompressionTypeEnum.Zip;
            if (properties != null && properties.Contains("CompressionType"))
            {
                object compressionType = properties["CompressionType"];
                _compressionType = compressionType is CompressionTypeEnum
                    ? (CompressionTypeEnum)compressionType
                    : CompressionHelper.ConvertCompressionType(compressionType as string);
            }
        }

        public IClientChannelSinkProvider Next
        {
            get { return _nextProvider; }
            set { _nextProvider = value; }
        }

        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
        {
            // The transport sink comes from the next provider; this sink hands its streams on to it.
            IClientChannelSink nextSink = _nextProvider.CreateSink(channel, url, remoteChannelData);
            return new CompressionClientSink(nextSink, _compressionType);
        }
    }
}
