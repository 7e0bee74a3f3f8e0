/*
 * Exception carrying an HttpErrorCodeEnum, from which StatusCode (its Value) and StatusDescription
 * (its ToString) are derived, with Message overridden to return the text given at construction.
 */
using System;

namespace PellaLor.Common.Net.Http
{
	public sealed class HttpException : Exception
	{
		private readonly HttpErrorCodeEnum _errorCode;
		private readonly string _message;

		private HttpException()
		{
		}

        /// <summary>
        /// Message will be an empty string for exceptions built this way.
        /// </summary>
        public HttpException(HttpErrorCodeEnum errorCode)
            : this(errorCode, string.Empty)
		{
		}

        public HttpException(HttpErrorCodeEnum errorCode, string message)
        {
			_errorCode = errorCode;
			_message = message;
        }

        /// <summary>
        /// Copies the inner exception's message, so Message and the base message match; ex must not
        /// be null because its Message is read.
        /// </summary>
        public HttpException(HttpErrorCodeEnum errorCode, Exception ex)
            : base(ex.Message, ex)
        {
            _errorCode = errorCode;
            _message = ex.Message;
        }

		public override string Message
		{
			get
			{
				return _message;
			}
		}
	
		/// <summary>
		/// Response status code
		/// </summary>
		public int StatusCode
		{
			get
			{
				return _errorCode.Value;
			}
		}

		/// <summary>
		/// Response status description
		/// </summary>
		public string StatusDescription
		{
			get
			{
				return _errorCode.ToString();
			}
		}

		public HttpErrorCodeEnum ErrorCode
		{
			get
			{
				return _errorCode;
			}
		}
	}
}
