/*
 * Static helpers that decide whether the engine side is running by checking for named mutexes, and
 * cache a unique processing ID fetched over IPC when it is. The cached ID feeds
 * GetUniqueProcessingIDHeaderData, which supplies the header to stamp, and
 * ValidateUniqueProcessingID, which checks a header value against it. IsRemoteEngineRunning must
 * be read, or UniqueProcessingID set, before either helper can succeed. Any exception during the
 * engine check clears the cache, so a later check fetches the ID again. The cache is a single
 * static field shared by every caller.
 */
using System;
using System.Text;
using PellaLor.Common.Reflection;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC.Client;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Threading;

namespace PellaLor.Enterprise.Platform.IIS.SMTP
{
    internal static class EngineStateVerificator
    {
        #region String constants

        /// <summary>
        /// Header name returned by GetUniqueProcessingIDHeaderData together with the cached ID.
        /// </summary>
        public const string HEADERNAME_UNIQUE_PROCESSING_ID = "X-PellaLor-UPID";

        #endregion

        #region Private fields

        /// <summary>
        /// Null until IsRemoteEngineRunning fetches an ID or the setter assigns one; reset to null
        /// whenever the running check throws.
        /// </summary>
        private static string _uniqueProcessingID;

        #endregion

        #region Public properties
        
        public static bool IsRemoteEngineRunning
        {
            get
            {
                try
                {
                    // A true result from Mutex.Exists is taken to mean the engine is up; otherwise
                    // the getter falls through to false without touching the cache.
                    if (Mutex.Exists("SFSMGIISSMTP"))
                    {
                        // The ID is fetched only once; later reads reuse it. If the IPC call
                        // throws, the catch clears the cache and the getter returns false even
                        // though the mutex exists.
                        if (_uniqueProcessingID == null)
                            _uniqueProcessingID =
                                IPCClientInteractionFactory<
                                    IEventSinkInteraction,
                                    IPCEventSinkClientInteractionConfiguration,
                                    IPCEventSinkClientInteraction
                                >
                                .Current.GetUniqueProcessingID();
                        return true;
                    }
                }
                catch (System.Threading.AbandonedMutexException)
                {
                    // no big problem
                    _uniqueProcessingID = null;
                }
                catch (Exception)
                {
                    // Covers every other failure, including errors from the IPC call, so callers
                    // only ever see true or false.
                    _uniqueProcessingID = null;
                }

                return false;

            }
        }

        public static bool IsGreylistingEnabled
        {
            get
            {
                try
                {
                    // Not cached: each read checks the mutex again, and any exception is reported
                    // as false.
                    return Mutex.Exists("SFSEMIISSMTPGREYLISTING");
                }
                catch (System.Threading.AbandonedMutexException)
                {
                    // no big problem
                }
                catch (Exception)
                {
                }

                return false;

            }
        }

        public static string UniqueProcessingID
        {
            get { return _uniqueProcessingID; }
            set { _uniqueProcessingID = value; }
        }

        /// <summary>
        /// Returns false with both outputs set to empty strings when no ID is cached, so callers
        /// must check the result before adding a header.
        /// </summary>
        public static bool GetUniqueProcessingIDHeaderData(out string headerName, out string headerValue)
        {
            if (_uniqueProcessingID != null)
            {
                headerName = HEADERNAME_UNIQUE_PROCESSING_ID;
                headerValue = _uniqueProcessingID;
                return true;
            }

            headerName = string.Empty;
            headerValue = string.Empty;
            return false;
        }

        /// <summary>
        /// Compares the UTF-8 bytes of headerValue with the characters of the cached ID one
        /// position at a time. For an ASCII ID such as "abc", the bytes 97, 98 and 99 equal the
        /// characters, and the method returns true. A null or empty value always yields false.
        /// </summary>
        public static bool ValidateUniqueProcessingID(string headerValue)
        {
            bool isMatching = true;

            if (!string.IsNullOrEmpty(headerValue))
            {
                Byte[] bytes = Encoding.UTF8.GetBytes(headerValue);
                int length = bytes.Length;
                // If no ID has been cached yet, _uniqueProcessingID is null and nothing
                // matches.
                if (_uniqueProcessingID != null && length == _uniqueProcessingID.Length)
                {
                    for (int i = 0; i != length; i++)
                    {
                        // The byte and the char are both widened to int before comparison, so a
                        // non-ASCII character, which encodes to two or more bytes with values of
                        // 128 or more, changes the length or values and fails the match.
                        if (bytes[i] != _uniqueProcessingID[i])
                        {
                            isMatching = false;
                            break;
                        }
                    }
                }
                else
                {
                    isMatching = false;
                }
            }
            else
            {
                isMatching = false; 
            }

            return isMatching;
        }

        #endregion
    }
}
