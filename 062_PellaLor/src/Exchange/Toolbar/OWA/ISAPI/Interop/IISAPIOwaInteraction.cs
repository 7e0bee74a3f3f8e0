/*
 * COM-visible contract by which a caller learns which content types and file names to check, asks
 * for integrated page content with caching hints, and passes GET and POST requests with the user's
 * SID.
 */
using System;
using System.Runtime.InteropServices;


namespace PellaLor.Exchange.Toolbar.OWA.ISAPI.Interop
{
	/// <summary>
	/// This Guid equals IID_IISAPIOwaInteraction in ISAPIOWAInteractionConstants, so the two must
	/// change together.
	/// </summary>
	[ComVisible(true)]
	[Guid("CD8A051F-493A-499F-91AC-F43402FB7095")]
	public interface IISAPIOwaInteraction
	{
		bool GetFilteringDetails(out int contentTypesToCheck, out int filenamesToCheck);
		
		bool GetContentTypeToCheck(int index, out string contentType);
		
		bool GetFilenameToCheck(int index, out string filename);
		
		bool PerformIntegration(int filenameIndex, string physicalPath, out string content, out bool inProcCacheable, out string cacheHeaders);
		
		bool ProcessGetRequest(string querystring, string userSID, out byte[] data);
		
		bool ProcessPostRequest(string querystring, string body, string userSID, out byte[] data);
	}
}
