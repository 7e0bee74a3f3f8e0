/*
 * Declares a disposable editable mail backed by an ADODB stream: headers, bodies, images and
 * files, with a BeginUpdate and CommitUpdate pair.
 */
using System;
using ADODB;

namespace PellaLor.Enterprise.Web
{
	/// <summary>
	/// Summary for IMail.
	/// </summary>
	public interface IMail : IDisposable
	{
		void ClearAttachments();
		/// <summary>
		/// The ADODB Stream is passed by ref both ways, so the implementation may assign the
		/// caller's variable.
		/// </summary>
		void GetStream(ref Stream stream);
		void ReleaseStream(ref Stream stream);
		string GetHeader(string name);
		/// <summary>
		/// fieldValue is out, so it is assigned on every normal return, not only when the bool is
		/// true.
		/// </summary>
		bool GetHeader(string name, out string fieldValue);
		void SetHeader(string fieldName,string fieldValue);
		void BeginUpdate();
		void CommitUpdate();
		string AddImage(string path);
		string AddImage(string path, string cid);
		bool AddFile(string path, string name, string contentMediaType);

        string GetBodyPartBase64(int idx);
		//Properties
		string FromEmail{get;set;}
		string ToEmail{get;set;}
		string Subject{get;set;}
		string HtmlBody{get;set;}
		string TextBody{get;set;}
		string RFC822{get;set;}
        int BodyPartCount{get;}
		bool AutoGenerateTextBody{get;set;}
	}
}
