using System.IO;

namespace PellaLor.Enterprise.Administration.HttpModules.Compress
{
	///<summary>
	/// Abstract class that performs the compression
	///</summary>
	public abstract class CompressingFilter : HttpOutputFilter
	{
        /// <summary>
        /// The level is fixed at construction; subclasses read it when building their encoder.
        /// </summary>
        private readonly CompressionLevels _compressionLevel;
        /// <summary>
        /// Set once the Content-Encoding header has been appended, so subclasses add it only on
        /// their first write.
        /// </summary>
        private bool hasWrittenHeaders;

        /// <summary>
        /// Gets the content encoding.
        /// </summary>
        /// <value>The content encoding.</value>
        public abstract string ContentEncoding { get; }
        /// <summary>
        /// Initializes a new instance of the <see cref="CompressingFilter"/> class.
        /// </summary>
        /// <param name="baseStream">The base stream.</param>
        /// <param name="compressionLevel">The compression level.</param>
        protected CompressingFilter(Stream baseStream, CompressionLevels compressionLevel) : base(baseStream)
        {
            _compressionLevel = compressionLevel;
        }

        /// <summary>
        /// Gets the compression level.
        /// </summary>
        /// <value>The compression level.</value>
        protected CompressionLevels CompressionLevel
        {
            get { return _compressionLevel; }
        }
        /// <summary>
        /// Gets a value indicating whether [has written headers].
        /// </summary>
        /// <value><c>true</c> if [has written headers]; otherwise, <c>false</c>.</value>
        protected bool HasWrittenHeaders
        {
            get { return hasWrittenHeaders; }
        }

        /// <summary>
        /// Writes the headers.
        /// </summary>
    	protected void WriteHeaders()
		{
			//prevent against writing the headers twice in the event that 
			//write is called successive times.
            System.Web.HttpContext.Current.Response.AppendHeader("Content-Encoding", ContentEncoding);
			// The header goes to HttpContext.Current's response. It must be written before any
			// body bytes are sent, and on the request's own thread.
			hasWrittenHeaders = true;
		}
	}
}
