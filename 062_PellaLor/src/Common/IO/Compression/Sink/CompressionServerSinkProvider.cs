using System.Collections;
using System.Runtime.Remoting.Channels;

namespace PellaLor.Common.IO.Compression.Sink
{
    /// <summary>
    /// Puts a <see cref="CompressionServerSink"/> before the binary formatter of a server channel.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class CompressionServerSinkProvider : IServerChannelSinkProvider
    {
        private IServerChannelSinkProvider _nextProvider;

        /// <summary>
        /// The server takes each request's compression from its headers, so the properties name none.
        /// </summary>
        /// <param name="properties">Not used</param>
        /// <param name="providerData">Not used</param>
        public CompressionServerSinkProvider(IDictionary properties, ICollection providerData)
        {
        }

        public IServerChannelSinkProvider Next
        {
            get { return _nextProvider; }
            set { _nextProvider = value; }
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            // Next must be set before this call: the compression sink wraps the formatter it builds.
            IServerChannelSink nextSink = _nextProvider.CreateSink(channel);
            return new CompressionServerSink(nextSink);
        }

        public void GetChannelData(IChannelDataStore channelData)
        {
        }
    }
}
