/*
 * Inserts a compression stage into a .NET Remoting server channel: each sink built here wraps the
 * sink of the next provider in the chain.
 */
using System.IO.Compression;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Collections;

namespace PellaLor.Enterprise.Tools.IO.CompressionSink
{
    public class CompressionServerSinkProvider : IServerChannelSinkProvider
    {
        private IServerChannelSinkProvider _nextProvider;

        /// <summary>
        /// Configuration properties and provider data are accepted but ignored.
        /// </summary>
        public CompressionServerSinkProvider(IDictionary properties, ICollection providerData)
        {
        }

        #region IServerChannelSinkProvider Members

        public IServerChannelSinkProvider Next
        {
            get
            {
                return _nextProvider;
            }
            set
            {
                _nextProvider = value;
            }
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
			// The next provider's sink is built first and then wrapped, so the compression sink
			// sees incoming messages before it. Next must be set before this call.
			IServerChannelSink underlyingSink = _nextProvider.CreateSink(channel);
          
            return new CompressionServerSink(underlyingSink);
        }

        /// <summary>
        /// Adds no channel data.
        /// </summary>
        public void GetChannelData(IChannelDataStore channelData)
        {
        }

        #endregion
    }
}
