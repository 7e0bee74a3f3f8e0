using System;
using System.Runtime.InteropServices;

namespace PellaLor.Exchange.Toolbar.OWA.ISAPI.Interop
{
	/// <summary>
	/// Interface for the ISAPIOwaInteraction class.
	/// </summary>
	[Guid(ISAPIOWAInteractionConstants.IID_IISAPIOWAInteraction)]
	[ComVisible( true )]
	public interface IISAPIOwaInteraction
	{
	    /// <summary>
	    /// Gets the filtering configuration.
	    /// </summary>
	    /// <param name="contentTypesToCheck">The number of content types to check.</param>
	    /// <param name="filenamesToCheck">The number of filenames to check.</param>
		/// <returns>Always true.</returns>
	    bool GetFilteringDetails(out int contentTypesToCheck, out int filenamesToCheck );

	    /// <summary>
	    /// Gets the content type to check with a particular index.
	    /// </summary>
	    /// <param name="index">The index of the content type to check.</param>
	    /// <param name="contentType">The resulting content type or null.</param>
		/// <returns>Whether the content type was found (true) or not (false).</returns>
	    bool GetContentTypeToCheck( int index, out string contentType );
        
	    /// <summary>
	    /// Gets the filename to check with the specified index.
	    /// </summary>
	    /// <param name="index">The index of the file name to check.</param>
	    /// <param name="filename">The resulting filename or null.</param>
		/// <returns>Whether the file name was found (true) or not (false).</returns>
	    bool GetFilenameToCheck( int index, out string filename );

	    /// <summary>
	    /// The interface is COM-visible under a fixed IID, so callers bind to member order and
	    /// signatures. Add members only at the end and keep existing signatures unchanged.
	    /// </summary>
	    bool PerformIntegration(int filenameIndex, string physicalPath, out string content, out bool inProcCacheable, out string cacheHeaders);

        /// <summary>
        /// The bool reports success, and the response bytes come back through data.
        /// </summary>
        bool ProcessGetRequest( string querystring, string userSID, out byte[] data );

        /// <summary>
        /// Same as ProcessGetRequest, with the request body also passed as a string.
        /// </summary>
        bool ProcessPostRequest( string querystring, string body, string userSID, out byte[] data ); 
    }
}
