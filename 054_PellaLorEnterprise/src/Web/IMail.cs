/*
 * Declares a disposable mail contract covering addresses, subject, HTML and text bodies, raw
 * RFC822 text, headers, embedded images and file attachments, with access to the content as an
 * ADODB stream passed by ref.
 */
using System;
using System.Web.Mail;
using System.Net.Mail;
using System.IO;

using ADODB;

namespace PellaLor.Enterprise.Web
{
	/// <summary>
	/// Summary description for IWebMail.
	/// </summary>
	public interface IMail : IDisposable
	{
		// properties
		string FromEmail{get;set;}
		string ToEmail{get;set;}
		string Subject{get;set;}
		string HtmlBody{get;set;}
		string TextBody{get;set;}

		string RFC822{get;set;}

		int BodyPartCount{get;}
		bool AutoGenerateTextBody{get;set;}

		void ClearAttachments();

		void GetStream(ref ADODB.Stream stream);

		void ReleaseStream(ref ADODB.Stream stream);

		string GetHeader(string name);

		/// <summary>
		/// Unlike the single-argument overload, this returns a bool and hands the header's value
		/// back through the out parameter.
		/// </summary>
		bool GetHeader(string name, out string fieldValue);

		void SetHeader(string fieldName, string fieldValue);

        void BeginUpdate();
        
        void CommitUpdate();        

		string AddImage(string path);

		string AddImage(string path, string cid);

		bool AddFile(string path, string name, string contentMediaType);
        
		string GetBodyPartBase64(int idx);
	}
}
