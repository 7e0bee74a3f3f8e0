/*
 * Exposes the OWA toolbar to a COM caller as a just-in-time-activated serviced component. The
 * caller first asks GetFilteringDetails how many content types and filenames apply. It then
 * fetches each entry by index with GetContentTypeToCheck and GetFilenameToCheck. For a matching
 * file it calls PerformIntegration with a filename index and path to get rewritten content and
 * cache headers. ProcessGetRequest and ProcessPostRequest wrap toolbar commands in an
 * ISAPIHttpContext, run them through ExchangeOWACommandProcessor and return complete HTTP response
 * bytes. Each method picks its per-version tables or integrator from
 * ExchangeServerContext.Version, catches exceptions, logs them when logging is enabled, and
 * reports failure through its return value or an error text.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using EnterpriseServices = System.EnterpriseServices;
using Web = System.Web;

using PellaLor.Common;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Security;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Toolbar.OWA.Processing;
using PellaLor.Exchange.Toolbar.OWA.Platform.Server.Exchange;

namespace PellaLor.Exchange.Toolbar.OWA.ISAPI.Interop
{
    /// <summary>
    /// Serviced component handling the Outlook Web Access interaction for the
    /// PellaLor Exchange OWA Toolbar extension.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None),
    Guid("5A3E437B-E39B-4701-8CE6-3A0F38E53C00"),
    ComVisible(true),
    ProgId("PellaLor.Exchange.Toolbar.OWA.ISAPI.OWAInteraction"),
    EnterpriseServices.JustInTimeActivation(true),
    EnterpriseServices.Transaction(EnterpriseServices.TransactionOption.Disabled)]
    public sealed class ISAPIOWAInteraction : EnterpriseServices.ServicedComponent,
        IISAPIOwaInteraction
    {
        /// <summary>
        /// The empty Public constructor.
        /// </summary>
        public ISAPIOWAInteraction()
        {
        }


        #region IISAPIOwaInteraction Members

        /// <summary>
        /// Gets the values used to determine which requests to process for content integration.
        /// </summary>
        /// <param name="contentTypesToCheck">The number of different content types to check for.</param>
        /// <param name="filenamesToCheck">The number of different filenames to check for.</param>
        /// <returns><see langword="true"/> if the values returned are to be trusted, otherwise <see langword="false"/>.</returns>
        public bool GetFilteringDetails(out int contentTypesToCheck, out int filenamesToCheck)
        {
            // Every branch below either returns true with both counts or throws, so the catch and
            // the zeroed outputs after it handle both an unknown version and any failure while
            // reading the version or the arrays.
            try
            {
                // The counts are the lengths of the chosen integrator class's static arrays. The
                // index getters below read the same arrays, so valid indexes for a version run
                // from 0 to its count minus one.
                if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2000)
                {
                    contentTypesToCheck = Exchange2000OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2000OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2003)
                {
                    contentTypesToCheck = Exchange2003OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2003OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2007)
                {
                    contentTypesToCheck = Exchange2007OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2007OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2010)
                {
                    contentTypesToCheck = Exchange2010OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2010OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2013)
                {
                    contentTypesToCheck = Exchange2013OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2013OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2016)
                {
                    contentTypesToCheck = Exchange2016OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2016OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2019)
                {
                    contentTypesToCheck = Exchange2019OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES.Length;
                    filenamesToCheck = Exchange2019OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES.Length;
                    return true;
                }
                else
                {
                    // A version outside the seven handled values falls into the catch, and the
                    // caller sees false with both counts zero.
                    throw new Exception("ISAPIOWAInteraction.GetFilteringDetails() : Failed to acquire Exchange version");
                }
            }
            catch (Exception ex)
            {
                // Logging depends on configuration; with it off, a failure shows only as the false
                // return.
                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }

            // Out parameters must be assigned on the exception path too, and zero counts mean
            // there is nothing to filter.
            contentTypesToCheck = 0;
            filenamesToCheck = 0;

            return false;
        }

        /// <summary>
        /// Gets the content type at the specified index.
        /// </summary>
        /// <param name="index">The index of the content type.</param>
        /// <param name="contentType">The content type as found at the specified index.</param>
        /// <returns><see langword="true"/> if a content type are found at the specified index, otherwise <see langword="false"/>.</returns>
        public bool GetContentTypeToCheck(int index, out string contentType)
        {
            // Uses the same version dispatch as GetFilteringDetails and reads the content-type
            // array it counted.
            try
            {
                if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2000)
                {
                    // An index outside 0 to length minus one throws IndexOutOfRangeException. The
                    // catch turns that into false with a null content type: with three entries,
                    // index 3 gives false.
                    contentType = Exchange2000OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2003)
                {
                    contentType = Exchange2003OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2007)
                {
                    contentType = Exchange2007OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2010)
                {
                    contentType = Exchange2010OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2013)
                {
                    contentType = Exchange2013OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2016)
                {
                    contentType = Exchange2016OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2019)
                {
                    contentType = Exchange2019OWAIntegrator.SHOULD_FILTER_CONTENT_TYPES[index];
                    return true;
                }
                else
                {
                    throw new Exception("ISAPIOWAInteraction.GetContentTypeToCheck() : Failed to acquire Exchange version");
                }
            }
            catch (Exception ex)
            {
                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }

            contentType = null;
            return false;
        }

        /// <summary>
        /// Gets the filename at the specified index.
        /// </summary>
        /// <param name="index">The index of the filename.</param>
        /// <param name="filename">The filename as found at the specified index.</param>
        /// <returns><see langword="true"/> if a filename are found at the specified index, otherwise <see langword="false"/>.</returns>
        public bool GetFilenameToCheck(int index, out string filename)
        {
            // Mirrors GetContentTypeToCheck but reads the filename array; an out-of-range index
            // likewise yields false and a null filename.
            try
            {
                if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2000)
                {
                    filename = Exchange2000OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2003)
                {
                    filename = Exchange2003OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2007)
                {
                    filename = Exchange2007OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2010)
                {
                    filename = Exchange2010OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2013)
                {
                    filename = Exchange2013OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2016)
                {
                    filename = Exchange2016OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else if (ExchangeServerContext.Version == ExchangeServerVersionEnum.Exchange2019)
                {
                    filename = Exchange2019OWAIntegrator.SHOULD_FILTER_CONTENT_FILENAMES[index];
                    return true;
                }
                else
                {
                    throw new Exception("ISAPIOWAInteraction.GetFilenameToCheck() : Failed to acquire Exchange version");
                }
            }
            catch (Exception ex)
            {
                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }

            filename = null;
            return false;
        }

        /// <summary>
        /// Performs content integration with the Toolbar.
        /// </summary>
        /// <param name="filenameIndex">The index of the filename the file is referenced by.</param>
        /// <param name="physicalPath">The physical path to the file.</param>
        /// <param name="content">The new content for the loaded object.</param>
        /// <param name="inProcCacheable">Tells if the content are cacheable then inproc or not.</param>
        /// <param name="cacheHeaders">HTTP cache-control headers to return with the response to the browser</param>
        /// <returns><see langword="true"/> if the integration was performed successfully, otherwise <see langword="false"/>.</returns>
        public bool PerformIntegration(int filenameIndex, string physicalPath, out string content, out bool inProcCacheable, out String cacheHeaders)
        {
            // All outputs are set up front, so any exception path leaves content and cacheHeaders
            // null and inProcCacheable false.
            content = null;
            inProcCacheable = false;
            cacheHeaders = null;
            // Declared outside the try so the finally block can close the stream on every path.
            FileStream fs = null;

            try
            {
                FileInfo file = new FileInfo(physicalPath);
                // A missing file throws into the catch, so the method logs the path and returns
                // false.
                if (file.Exists)
                {
                    //Open File Stream
                    fs = file.OpenRead();
                    // Convert.ToInt32 throws OverflowException for a file longer than int.MaxValue
                    // bytes, which becomes a false return. The length also sizes both the byte
                    // buffer and the builder.
                    int contentLength = Convert.ToInt32(file.Length);

                    // Read out file
                    StringBuilder sb = new StringBuilder(contentLength);
                    byte[] dataArray = new byte[contentLength];
                    int bytesRead;
                    do
                    {
                        // Each pass asks for up to the full file length, read into the start of
                        // the buffer, and the loop stops when Read returns 0 at end of stream. A
                        // 10-byte file is normally read in one pass of 10 bytes followed by a pass
                        // of 0.
                        bytesRead = fs.Read(dataArray, 0, contentLength);
                        if (bytesRead != 0)
                        {
                            // Each chunk is decoded as UTF-8 and appended, so the builder ends up
                            // holding the file's text.
                            sb.Append(Encoding.UTF8.GetString(dataArray, 0, bytesRead));
                        }
                    } while (bytesRead != 0);

                    // An empty file leaves the builder empty and is reported as a failure instead
                    // of being integrated.
                    if (sb.Length != 0)
                    {
                        ExchangeOWAIntegratorBase integrator = null;

                        // Picks the integrator for the running Exchange version. A version without
                        // a case leaves integrator null, which is reported as a failure below.
                        switch (ExchangeServerContext.Version)
                        {
                            case ExchangeServerVersionEnum.Exchange2000:
                                {
                                    integrator = new Exchange2000OWAIntegrator(filenameIndex);
                                }
                                break;
                            case ExchangeServerVersionEnum.Exchange2003:
                                {
                                    integrator = new Exchange2003OWAIntegrator(filenameIndex);
                                }
                                break;
                            case ExchangeServerVersionEnum.Exchange2007:
                                {
                                    integrator = new Exchange2007OWAIntegrator(filenameIndex);
                                }
                                break;
                            case ExchangeServerVersionEnum.Exchange2010:
                                {
                                    integrator = new Exchange2010OWAIntegrator(filenameIndex);
                                }
                                break;
                            case ExchangeServerVersionEnum.Exchange2013:
                                {
                                    integrator = new Exchange2013OWAIntegrator(filenameIndex);
                                }
                                break;
                            case ExchangeServerVersionEnum.Exchange2016:
                                {
                                    integrator = new Exchange2016OWAIntegrator(filenameIndex);
                                }
                                break;
                            case ExchangeServerVersionEnum.Exchange2019:
                                {
                                    integrator = new Exchange2019OWAIntegrator(filenameIndex);
                                }
                                break;
                        }

                        if (integrator != null)
                        {
                            // Call function that manipulates data
                            content = integrator.PerformIntegration(sb.ToString());
                            // The integrator decides whether the caller may keep the result in its
                            // in-process cache, while the headers built next always mark the
                            // response as publicly cacheable.
                            inProcCacheable = integrator.CacheableFile;

                            //  Setup default cache headers as ISAPIOWAInteraction.PerformIntegration is always a cacheable file

                            StringBuilder ibuff = new StringBuilder(256);

                            // Expires is set 86400 seconds (one day) after the current UTC time
                            // and Last-Modified to now, both formatted by HttpStrategy. Each line
                            // ends in CRLF so the caller can use the block as raw header text.
                            ibuff.AppendFormat("Expires: {0}\r\n", HttpStrategy.ConvertDateTimeToWebClientDateTime(DateTime.UtcNow.AddSeconds(86400)));
                            ibuff.AppendFormat("Last-Modified: {0}\r\n", HttpStrategy.ConvertDateTimeToWebClientDateTime(DateTime.UtcNow));
                            // The ETag is the quoted MD5 hash of a fixed string, so it is
                            // identical for every file and every call.
                            ibuff.AppendFormat("Etag: \"{0}\"\r\n", Hashing.MD5Hash("5.3.0.6"));
                            ibuff.Append("Cache-Control: public\r\n");

                            cacheHeaders = ibuff.ToString();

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
                // Every failure, from a missing file to an integrator exception, ends here and
                // leads to a false return with the outputs set at the start.
                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
            }
            finally
            {
                // Close file stream
                if (fs != null)
                {
                    // Runs on success and failure alike, so the file handle is released even when
                    // an exception follows the open.
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }

            // Reached only through the catch, since the success path returns true inside the try.
            return false;
        }


        /// <summary>
        /// Processes any GET requests to the Toolbar server.
        /// </summary>
        /// <param name="querystring">The querystring of the request.</param>
        /// <param name="userSID">The user sid of the logged in user.</param>
        /// <param name="data">The processed data response.</param>
        /// <returns><see langword="true"/> if the request was processed successfully, otherwise <see langword="false"/>.</returns>
        public bool ProcessGetRequest(string querystring, string userSID, out byte[] data)
        {
            // Declared outside the try so the finally block can dispose the context on every path.
            ISAPIHttpContext httpContext = null;

            try
            {
                // A GET has no body, so an empty string is parsed into an empty post collection.
                httpContext = new ISAPIHttpContext(querystring, String.Empty, userSID, "GET");

                if (!ExchangeOWACommandProcessor.ProcessRequest(new ExHttpContext(httpContext)))
                    httpContext.ResponseSetCacheability(Web.HttpCacheability.NoCache);

                // CompleteRequest must run before the finally block disposes the context, because
                // disposal discards the buffered body and headers.
                data = httpContext.CompleteRequest();
                return true;
            }
            catch (Exception ex)
            {
                // On an exception the returned bytes are only this UTF-8 message text, without the
                // status line or headers that CompleteRequest builds. The method still returns
                // true, so the error shows only in the data.
                data = Encoding.UTF8.GetBytes("An error occurred :: " + ex.Message);

                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                return true;
            }
            finally
            {
                // Dispose object
                if (httpContext != null)
                {
                    // Disposal clears the context's collections and buffer; the byte array already
                    // copied into data is unaffected.
                    httpContext.Dispose();
                    httpContext = null;
                }
            }
        }

        /// <summary>
        /// Processes any POST requests to the Toolbar server.
        /// </summary>
        /// <param name="querystring">The querystring of the request.</param>
        /// <param name="body">The posted body of the request.</param>
        /// <param name="userSID">The user sid of the logged in user.</param>
        /// <param name="data">The processed data response.</param>
        /// <returns><see langword="true"/> if the request was processed successfully, otherwise <see langword="false"/>.</returns>
        public bool ProcessPostRequest(string querystring, string body, string userSID, out byte[] data)
        {
            ISAPIHttpContext httpContext = null;

            try
            {
                // Same flow as ProcessGetRequest, except the body is parsed into the post
                // collection as name=value pairs and the method is recorded as POST.
                httpContext = new ISAPIHttpContext(querystring, body, userSID, "POST");

                // As with GET, a false result from the processor forces no-cache headers before
                // the response is assembled.
                if (!ExchangeOWACommandProcessor.ProcessRequest(new ExHttpContext(httpContext)))
                    httpContext.ResponseSetCacheability(Web.HttpCacheability.NoCache);

                data = httpContext.CompleteRequest();
                return true;
            }
            catch (Exception ex)
            {
                // Error handling matches ProcessGetRequest: the message text becomes the data and
                // the method returns true.
                data = Encoding.UTF8.GetBytes("An error occurred :: " + ex.Message);

                if (OWAToolbarConfiguration.LogEnabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important);
                return true;
            }
            finally
            {
                // Dispose object
                if (httpContext != null)
                {
                    // Runs after CompleteRequest has copied the response out, so disposing here
                    // loses nothing that is returned.
                    httpContext.Dispose();
                    httpContext = null;
                }
            }
        }


        #endregion
    }
}
