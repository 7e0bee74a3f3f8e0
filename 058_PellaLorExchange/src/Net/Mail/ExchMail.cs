using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;

using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;

using PellaLor.Common.Core.Mail;

using PellaLor.Common.Plugin.v1;


namespace PellaLor.Exchange.Net.Mail
{
	/// <summary>Exchange mail impl. </summary>
	[Serializable]
	public sealed class ExchMail : CoreMail
	{
		/// <summary>Default constructor </summary>
		private ExchMail()
		{}


		/// <summary>Copy constructor </summary>
		public ExchMail(Entity rootEntity)
		: base(rootEntity)
		{}


		/// <summary>Constructor that builds the object from an EML byte buffer.
		/// </summary>
		public ExchMail(byte[] eml) :
			base(eml)
		{}


		/// <summary>Constructor that builds the mail object from EML. </summary>
		public ExchMail(System.IO.Stream stream) :
			base(stream)
		{}


		/// <summary>Constructor that builds the mail object from EML. </summary>
		public ExchMail(IASCIIStringBuffer eml) :
			base(eml)
		{}


        /// <summary>Constructor that builds the mail object from EML. </summary>
        public ExchMail(IMail mail)
            : base(mail)
        {}


		/// <summary>Constructor that builds the mail object from EML. </summary>
		public ExchMail(IPluginMail mail)
		: this((IMail) mail)
		{}


		/// <summary>Serialization constructor </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		private ExchMail(SerializationInfo info, StreamingContext context)
		: base(info, context) {}


		/// <summary>Clone </summary>
		public override IMail Clone()
		{
			// The private empty constructor gives a blank instance, so the clone's runtime type
			// stays ExchMail.
			ExchMail clone = new ExchMail();
			// The empty constructor sets no mail content. CloneInternal must run before returning,
			// or callers would receive an empty mail.
			CloneInternal(clone);
			return clone;
		}
	}
}
