using System;
using System.IO;
using ADODB;
using CDO;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.Web;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Common interface for objects encapsulation one message, that is
	/// possibly being passed between the filters, or within the mail server.
	/// </summary>
	public interface IMessageInfo : IDisposable
	{


		/// <summary>
		/// Create time of this message.
		/// </summary>
		DateTime CreateTime
		{
			// CreateTime has a setter, so it is not guaranteed to be the moment the instance was
			// built.
			get;
			set;
		}


		/// <summary>
		/// Get the name of the ULO we originally got the message from.
		/// </summary>
		string MessageID
		{
			// MessageID has no setter, so the ID an instance starts with stays fixed for the whole
			// life of that instance.
			get;
		}


		/// <summary>
		/// Get/set message string.
		/// </summary>
		string Message
		{
			// Message moves the whole content as one string in both directions; GetContentRaw
			// returns the bytes without any conversion to text.
			get;
			set;
		}


		/// <summary>
		/// Message size in bytes
		/// </summary>
		long MessageSize
		{
			// MessageSize is counted in bytes, so it can differ from Message.Length, which counts
			// UTF-16 characters; non-ASCII text makes the two drift apart.
			get;
		}


		/// <summary>
		/// Set the result for one filter.
		/// </summary>
		/// <param name="filterGUID">GUID of the filter, which produced the result</param>
		/// <param name="filterResult">The result structure produced by the filter.</param>
		void SetFilterResult(string filterGUID, IFilterResult filterResult);

		/// <summary>
		/// Get the result produced by a certain filter. This will return a null
		/// reference if that filter didn't get a shot at the message.
		/// </summary>
		/// <param name="filterGUID">GUID of the filter a result is requested from</param>
		/// <returns>IFilterResult</returns>
		IFilterResult GetFilterResult(string filterGUID);


		/// <summary>
		/// Method to increment the reference count to this message
		/// </summary>
		long AddReference();


		/// <summary>
		/// Release method should be used to decrement the reference count to this message.
		/// </summary>
		/// <returns>The new reference count.</returns>
		long ReleaseReference();


		/// <summary>
		/// Should be called before first using the Stream property.
		/// </summary>
		uint GetHandle();


		/// <summary>
		/// Should be done asap after finishing using the stream resource.
		/// </summary>
		void ReleaseHandle();

		/// <summary>
		/// Used to get the raw binary content of the message rather than the ADODB COM interface.
		/// </summary>
		byte[] GetContentRaw();


		/// <summary>
		/// Save message into the specified stream.
		/// </summary>
		/// <param name="dstStream">Stream to copy message to.</param>
		void SaveMessage(ref ADODB.Stream stream);


		/// <summary>
		/// Save message and return it as a string.
		/// </summary>
		void SaveMessage(ref string message);


		/// <summary>
		/// Copy the original message to another message. Fields not residing in the COM resource will NOT be copied.
		/// </summary>
		void CopyMessage(ref IMail dstMail); 

		/// <summary>
		/// Save message into a new file.
		/// </summary>
		void NewFileResource(string filename);

		/// <summary>
		/// The sync root should be used whenever locking to access the message itself or the message info instance.
		/// </summary>
		object SyncRoot { get;}


		/// <summary>
		/// Ensure that this object is not imminent to be removed from message info cache. (P.E.,
		/// if IsImminentCacheTimeout was true at the time of this call, it definitively would not
		/// be immediately after this call)
		/// 
		/// The code calling this should not (may not) hold a lock on the SyncRoot.
		/// </summary>
		void EnsureNonImminentCacheTimeout();
	}
}
