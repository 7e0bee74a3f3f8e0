/*
 * Exposes the running Exchange version's web-mail file filtering to a COM caller. The caller reads
 * two list lengths from `GetFilteringDetails`, then reads each entry by index through
 * `GetContentTypeToCheck` and `GetFilenameToCheck`. `PerformIntegration` runs a file's text
 * through the integrator class for that version and returns the rewritten text with cache headers.
 * `ProcessGetRequest` and `ProcessPostRequest` wrap a query string and body in an ISAPI context,
 * pass it to the command processor and return the response bytes. The class keeps no instance
 * state: every method reads the static `ExchangeServerContext.Version` again on each call.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Security;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Toolbar.OWA.Platform.Server.Exchange;
using PellaLor.Exchange.Toolbar.OWA.Processing;

namespace PellaLor.Exchange.Toolbar.OWA.ISAPI.Interop
{
    /// <summary>
    /// The ProgId and Guid identify the class to COM clients. Just-in-time activation is on and
    /// transactions are disabled, so calls run without a distributed transaction.
    /// </summary>
    [ProgId("PellaLor.Exchange.Toolbar.OWA.ISAPI.OWAInteraction")]
    [System.EnterpriseServices.Transaction(System.EnterpriseServices.TransactionOption.Disabled), ComVisible(true), ClassInterface(ClassInterfaceType.None), System.EnterpriseServices.JustInTimeActivation(true)]
    [Guid("5A3E437B-E39B-4701-8CE6-3A0F38E53C00")]
    public sealed class ISAPIOWAInteraction : System.EnterpriseServices.ServicedComponent, IISAPIOwaInteraction
    {
        #region Constructors ...
        /// <summary>
        /// COM activation needs a public parameterless constructor, and this one does no work
        /// beyond the base `ServicedComponent` setup.
        /// </summary>
        public ISAPIOWAInteraction() : base()
        {
        }
        #endregion

        #region IISAPIOwaInteraction Members ...
        /// <summary>
        /// Reports how many content types and how many file names the current version's integrator
        /// filters. These counts bound the indexes the caller may pass to the two indexed getters.
        /// For example, if the file-name list has 3 entries, indexes 0 to 2 are valid.
        /// </summary>
        public bool GetFilteringDetails(out int contentTypesToCheck, out int filenamesToCheck)
        {
            // An unknown version is thrown as an exception inside this try, so it takes the same
            // log-and-return-false path as any other failure.
            try
            {
                if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2000)
                {
                    // The counts are the `Length` of the two static arrays on the matching
                    // integrator class. They therefore change only if those arrays change.
                    contentTypesToCheck = Exchange2000OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2000OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2003)
                {
                    contentTypesToCheck = Exchange2003OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2003OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2007)
                {
                    contentTypesToCheck = Exchange2007OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2007OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2010)
                {
                    contentTypesToCheck = Exchange2010OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2010OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2013)
                {
                    contentTypesToCheck = Exchange2013OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2013OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2016)
                {
                    contentTypesToCheck = Exchange2016OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2016OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2019)
                {
                    contentTypesToCheck = Exchange2019OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2019OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else
                    throw new Exception("ISAPIOWAInteraction.GetFilteringDetails() : Failed to acquire Exchange version");
            }
            catch (Exception ex)
            {
                // The exception is logged only when configuration enables logging; either way it
                // is swallowed rather than passed to the COM caller.
                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }
            // Both outputs are zeroed on the failure path because C# requires out parameters to be
            // assigned before returning. A caller that ignores the false result will then loop
            // over nothing.
            contentTypesToCheck = 0; filenamesToCheck = 0;
            return false;
        }

        /// <summary>
        /// Returns the content type at `index` in the current version's filter list. An index
        /// outside 0 to count-1 raises `IndexOutOfRangeException`, which is caught below, so the
        /// method returns false with `contentType` null.
        /// </summary>
        public bool GetContentTypeToCheck(int index, out string contentType)
        {
            try
            {
                // The version chain matches the one in `GetFilteringDetails`, so a given index
                // refers to the same list whose length was reported there.
                if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2000)
                {
                    contentType = Exchange2000OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2003)
                {
                    contentType = Exchange2003OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2007)
                {
                    contentType = Exchange2007OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2010)
                {
                    contentType = Exchange2010OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2013)
                {
                    contentType = Exchange2013OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2016)
                {
                    contentType = Exchange2016OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2019)
                {
                    contentType = Exchange2019OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else
                    throw new Exception("ISAPIOWAInteraction.GetContentTypeToCheck() : Failed to acquire Exchange version");
            }
            catch (Exception ex)
            {
                // Failures are logged only if logging is enabled, then control falls through to
                // the null and false result.
                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }
            // A null output together with false is the only sign of a bad index or an unknown
            // version.
            contentType = null;
            return false;
        }

        /// <summary>
        /// Returns the file name at `index` in the current version's file-name list. Out-of-range
        /// indexes and unknown versions both end in a null output and a false result.
        /// </summary>
        public bool GetFilenameToCheck(int index, out string filename)
        {
            try
            {
                if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2000)
                {
                    filename = Exchange2000OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2003)
                {
                    filename = Exchange2003OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2007)
                {
                    filename = Exchange2007OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2010)
                {
                    filename = Exchange2010OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2013)
                {
                    filename = Exchange2013OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2016)
                {
                    filename = Exchange2016OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2019)
                {
                    filename = Exchange2019OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else
                    throw new Exception("ISAPIOWAInteraction.GetFilenameToCheck() : Failed to acquire Exchange version");
            }
            catch (Exception ex)
            {
                // Logging depends on the same configuration flag as the other methods and never
                // lets the exception escape.
                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }
            filename = null;
            return false;
        }

        /// <summary>
        /// Reads the whole file at `physicalPath` as UTF-8 text and runs it through a new
        /// integrator for the current version, built with `filenameIndex`. It returns the rewritten
        /// text, the integrator's cacheability flag and a block of response headers. Every output
        /// starts as null or false, so a failure leaves them there.
        /// </summary>
        public bool PerformIntegration(int filenameIndex, string physicalPath, out string content, out bool inProcCacheable, out string cacheHeaders)
        {
            content = null;
            inProcCacheable = false;
            cacheHeaders = null;
            // The stream is declared outside the try so the finally block can close it on every
            // path, including after the successful return.
            FileStream fsInput = null;

            try
            {
                ExchangeOWAIntegratorBase filteredContent = null;
                // A missing file is not opened; it is reported as an exception that the catch
                // below logs, giving a false result.
                FileInfo fileInfo = new FileInfo(physicalPath);
                if (fileInfo.Exists)
                {
                    fsInput = fileInfo.OpenRead();

                    // `Convert.ToInt32` throws `OverflowException` for files over `int.MaxValue`
                    // bytes, which also ends in a logged false result. The read buffer and the
                    // builder's starting capacity are both sized to the full file length.
                    int fileLength = Convert.ToInt32(fileInfo.Length), size;
                    StringBuilder contentBuilder = new StringBuilder(fileLength);
                    byte[] buf = new byte[fileLength];
                    // Reads repeat until `Read` returns 0, so the whole file is taken in even if
                    // one call returns fewer bytes than asked. For example, a 10-byte file might
                    // read 6, then 4, then 0.
                    do
                    {
                        size = fsInput.Read(buf, 0, fileLength);
                        if (size != 0)
                            contentBuilder.Append(Encoding.UTF8.GetString(buf, 0, size));
                    } while (size != 0);
                    // An empty file, or one whose bytes decode to no text, is treated as a failure
                    // rather than passed to the integrator.
                    if (contentBuilder.Length != 0)
                    {
                        // The switch has no default case. An unrecognised version leaves
                        // `filteredContent` null, which leads to the "Failed to acquire
                        // integrator" exception below.
                        switch (ExchangeServerContext.Version)
                        {
                            case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2000: filteredContent = new Exchange2000OWAIntegrator(filenameIndex); break;
                            case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2003: filteredContent = new Exchange2003OWAIntegrator(filenameIndex); break;
                            case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2007: filteredContent = new Exchange2007OWAIntegrator(filenameIndex); break;
                            case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2010: filteredContent = new Exchange2010OWAIntegrator(filenameIndex); break;
                            case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2013: filteredContent = new Exchange2013OWAIntegrator(filenameIndex); break;
                            case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2016: filteredContent = new Exchange2016OWAIntegrator(filenameIndex); break;
                            case PellaLor.Exchange.Platform.Exchange.Server.ExchangeServerVersionEnum.Exchange2019: filteredContent = new Exchange2019OWAIntegrator(filenameIndex); break;
                        }
                        if (filteredContent != null)
                        {
                            // The integrator transforms the loaded text, and its `CacheableFile`
                            // property decides whether the caller may cache the result in-process.
                            content = filteredContent.PerformIntegration(contentBuilder.ToString());
                            inProcCacheable = filteredContent.CacheableFile;
                            StringBuilder cacheHeadersBuilder = new StringBuilder(256);
                            // Expires is set 86400 seconds (24 hours) after now. For example, a
                            // call at 12:00 UTC gives an Expires value of 12:00 UTC the next day.
                            cacheHeadersBuilder.AppendFormat("Expires: {0}\r\n", HttpStrategy.ConvertDateTimeToWebClientDateTime(DateTime.UtcNow.AddSeconds(86400)));
                            // Last-Modified is the current UTC time, not the file's own timestamp,
                            // so it changes on every call.
                            cacheHeadersBuilder.AppendFormat("Last-Modified: {0}\r\n", HttpStrategy.ConvertDateTimeToWebClientDateTime(DateTime.UtcNow));
                            // The ETag is the MD5 hash of a fixed string. It is therefore
                            // identical for every file and every call, whatever the content.
                            cacheHeadersBuilder.AppendFormat("Etag: \"{0}\"\r\n", Hashing.MD5Hash("5.3.0.6"));
                            // Each header line ends in CRLF, so the caller can append the finished
                            // string directly to a raw HTTP header block.
                            cacheHeadersBuilder.Append("Cache-Control: public\r\n");
                            cacheHeaders = cacheHeadersBuilder.ToString();
                            return true;
                        }
                        else
                            throw new Exception("Failed to acquire integrator");
                    }
                    else
                        throw new Exception("No content loaded from file \"" + physicalPath + "\"");
                }
                else
                    throw new Exception("File \"" + physicalPath + "\" does not exist");
            }
            catch (Exception ex)
            {
                // Any failure in reading, choosing an integrator or transforming is logged when
                // enabled, then turned into a false result.
                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }
            finally
            {
                // The file stream is released here whether the method succeeded or failed.
                if (fsInput != null)
                {
                    fsInput.Close();
                    fsInput.Dispose();
                    fsInput = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles a GET by wrapping the query string and caller SID in an ISAPI context with an
        /// empty body. The context goes through the command processor, and the method returns
        /// whatever response bytes the context produces.
        /// </summary>
        public bool ProcessGetRequest(string querystring, string userSID, out Byte[] data)
        {
            ISAPIHttpContext isapiHttpContext = null;
            try
            {
                // The context is created inside the try so the finally block can dispose it even
                // if processing fails.
                isapiHttpContext = new ISAPIHttpContext(querystring, String.Empty, userSID, "GET");
                // When the processor reports false, the response is marked no-cache before
                // completion so the client does not keep that response.
                if (!ExchangeOWACommandProcessor.ProcessRequest(new ExHttpContext(isapiHttpContext)))
                    isapiHttpContext.ResponseSetCacheability(System.Web.HttpCacheability.NoCache);
                // `CompleteRequest` turns the built response into the byte array passed back to
                // the COM caller.
                data = isapiHttpContext.CompleteRequest();
                return true;
            }
            catch (Exception ex)
            {
                // On failure the exception message becomes a UTF-8 error body. The method still
                // returns true, so the caller sends that text as the response instead of handling
                // an error result.
                data = Encoding.UTF8.GetBytes("An error occurred :: " + ex.Message);
                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                return true;
            }
            finally
            {
                // Disposing the context here releases it on both the success and the error paths.
                if (isapiHttpContext != null)
                {
                    isapiHttpContext.Dispose();
                    isapiHttpContext = null;
                }
            }
        }

        /// <summary>
        /// Same flow as `ProcessGetRequest`, except that the request body is passed into the ISAPI
        /// context and the method is marked POST.
        /// </summary>
        public bool ProcessPostRequest(string querystring, string body, string userSID, out byte[] data)
        {
            ISAPIHttpContext isapiHttpContext = null;
            try
            {
                isapiHttpContext = new ISAPIHttpContext(querystring, body, userSID, "POST");
                // A false result from the processor marks the response no-cache, as in the GET
                // path.
                if (!ExchangeOWACommandProcessor.ProcessRequest(new ExHttpContext(isapiHttpContext)))
                    isapiHttpContext.ResponseSetCacheability(System.Web.HttpCacheability.NoCache);
                data = isapiHttpContext.CompleteRequest();
                return true;
            }
            catch (Exception ex)
            {
                // The error text is returned as the response body with a true result, matching the
                // GET handler's behaviour.
                data = Encoding.UTF8.GetBytes("An error occurred :: " + ex.Message);
                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                return true;
            }
            finally
            {
                // The context is disposed whether processing succeeded or threw.
                if (isapiHttpContext != null)
                {
                    isapiHttpContext.Dispose();
                    isapiHttpContext = null;
                }
            }
        }
        #endregion

    }
}
