using System;

namespace PellaLor.MailGateway.Processing
{
    /// <summary>
    /// Class for MessageProcessorResult
    /// 
    /// </summary>
    public sealed class MailProcessorResult
    {
        /// <summary>
        /// Without a constructor argument the result is Success. The retry time remains
        /// DateTime.MinValue until it is set.
        /// </summary>
        private ResultTypeEnum _result = ResultTypeEnum.Success;
        private DateTime _retryTime = DateTime.MinValue;

        /// <summary>
        /// Public constructor with default result value
        /// </summary>
        /// <param name="defaultValue">Default result value</param>
        public MailProcessorResult(ResultTypeEnum defaultValue)
        {
            _result = defaultValue;
        }

        /// <summary>
        /// Public default constructor
        /// </summary>
        public MailProcessorResult()
        {
        }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        public ResultTypeEnum Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }

        /// <summary>
        /// Gets or sets the retry time.
        /// </summary>
        /// <value>The retry time.</value>
        public DateTime RetryTime
        {
            get
            {
                return _retryTime;
            }
            set
            {
                _retryTime = value;
            }
        }

        /// <summary>
        /// Enumeration of mail result types.
        /// </summary>
        public enum ResultTypeEnum : byte
        {
            /// <summary>Failed</summary>
            Failed = 1,
            /// <summary>Success</summary>
            Success = 2,
            /// <summary>Retry</summary>
            Retry = 3,
            /// <summary>The name the inbound queue gives <see cref="Failed"/></summary>
            Error = Failed
        }
    }
}
