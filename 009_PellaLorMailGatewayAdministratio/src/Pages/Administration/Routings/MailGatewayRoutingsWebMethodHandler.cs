/*
 * Serves the administration web methods for mail routing connectors and SSL certificates.
 * ProcessRequestCallback picks a private static handler by the request's context name and HTTP
 * verb. Each handler reads request values or a JSON body, loads the routing list from
 * MailGatewayCacheManager, changes it and writes it back with SetRoutingList, then returns an HTTP
 * status. The routing list is the shared state: it holds the connector entries and an
 * SslCertificateManager with pending signing-request key infos and certificate policies. A
 * certificate issued from a signing request travels this path: create the request, download its
 * PEM, then upload the signed result so it is joined with the stored private key and imported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Security.Certificates;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Datagrid;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Common.Web.WebMethods.Security;
using PellaLor.Common.Web.WebMethods.Utility.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.MailGateway.Administration.Controls;
using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.Security;
using PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON;


namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings {
	/// <summary>
	/// Holds no instance state; every handler is static and reads the routing list again on each
	/// request, so nothing carries over between calls.
	/// </summary>
	public sealed class MailGatewayRoutingsWebMethodHandler : EnterpriseWebMethodRequestHandler {
		#region Private constants

		/// <summary>
		/// Each context name must appear both as a case in ProcessRequestCallback and in
		/// SupportedWebMethodNames; a name in only one of them is either never advertised or
		/// answered with Not_Found.
		/// </summary>
		private const string METHOD_ROUTINGCONNECTOR = "routingconnector";

		private const string METHOD_ROUTINGS = "routings";

		private const string METHOD_SERVER_IPADDRESSES = "serveripaddresses";

		private const string METHOD_CONNECTOR_TEMPLATE = "connectortemplate";

		private const string METHOD_VALIDATE_OUTBOUND_CONNECTOR_DOMAIN = "validateoutboundconnectordomain";

		private const string METHOD_VALIDATE_OUTBOUND_CONNECTOR_BACKEND_NETWORK_ENTRY = "validateoutboundconnectorbackendnetworkentry";

		private const string METHOD_OUTBOUND_CONNECTOR_STATE = "outboundconnectorstate";

        /// <summary>
        /// The singular and plural certificate names differ in role: the plural names list items
        /// for a grid, while the singular names act on one certificate or request chosen by
        /// UniqueID.
        /// </summary>
        private const string METHOD_CERTIFICATE_REQUESTS = "certificaterequests";
        private const string METHOD_CERTIFICATE_SIGNING_REQUEST = "certificatesigningrequest";
        private const string METHOD_CERTIFICATE_SIGNING_REQUEST_UPLOAD = "certificatesigningrequestupload";
	    private const string METHOD_CERTIFICATES = "certificates";
        private const string METHOD_CERTIFICATE = "certificate";
	    
	    #endregion

        #region SSL certificates

        /// <summary>
        /// Creation happens before the routing list is read, so when the list or its manager is
        /// missing the generated key info is dropped and the caller gets Not_Acceptable. A null
        /// body, a failed creation and a missing manager all end in the same 406.
        /// </summary>
        private static HttpErrorCodeEnum CreateCertificateSigningRequest(EnterpriseWebMethodContext handlerContext)
        {
            CertificateSigningRequestInfo info = JSONHelper.FromJSON<CertificateSigningRequestInfo>(handlerContext);
            if (info != null)
            {
                CertificateKeyInfo keyInfo;
                // The out parameter carries the new key info, which is stored and also returned to
                // the client as JSON so it can address the pending request by its ID.
                if (SslCertificateManager.CreateCertificateSigningRequest(info, out keyInfo))
                {
                    RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
                    if (routingList != null)
                    {
                        SslCertificateManager manager = routingList.SslCertificateManager;
                        if (manager != null)
                        {
                            // The key info is appended to the manager's list and the whole routing
                            // list is written back; every mutating handler here follows this get,
                            // change, SetRoutingList order.
                            manager.CertificateKeyInfoList.Add(keyInfo);
                            MailGatewayCacheManager.SetRoutingList(routingList);
                            return JSONHelper.OutputJSON(handlerContext, keyInfo);
                        }
                    }
                }
            }
            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// The ID must parse and must not be the empty GUID. RemoveCertificatePolicy is then called
        /// without a lookup first, so the result is No_Content whether or not a policy with that ID
        /// existed.
        /// </summary>
        private static HttpErrorCodeEnum DeleteCertificate(EnterpriseWebMethodContext handlerContext)
        {
            Guid uniqueID;
            if (handlerContext.TryGetRequestValue("UniqueID", out uniqueID))
            {
                if (uniqueID != Guid.Empty)
                {
                    RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
                    if (routingList != null)
                    {
                        SslCertificateManager manager = routingList.SslCertificateManager;
                        if (manager != null)
                        {
                            manager.RemoveCertificatePolicy(uniqueID);

                            MailGatewayCacheManager.SetRoutingList(routingList);
                            return HttpErrorCodeEnum.No_Content;
                        }
                    }
                }
            }
            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Unlike DeleteCertificate, this looks the key info up first, so an ID that names no
        /// pending request yields Not_Acceptable instead of No_Content.
        /// </summary>
        private static HttpErrorCodeEnum DeleteCertificateSigningRequest(EnterpriseWebMethodContext handlerContext)
        {
            Guid guid;
            if (handlerContext.TryGetRequestValue("UniqueID", out guid))
            {
                RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
                SslCertificateManager manager = routingList.SslCertificateManager;
                if(manager != null)
                {
                    CertificateKeyInfo info = manager.GetCertificateKeyInfo(guid);
                    if(info != null)
                    {
                        // Removal uses the object returned by the lookup, so only the key info
                        // that matched the ID is removed from the manager.
                        manager.RemoveCertificateKeyInfo(info);

                        MailGatewayCacheManager.SetRoutingList(routingList);
                        return HttpErrorCodeEnum.No_Content;
                    }
                }
            }

            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Despite the name, this sends binary PKCS#12 data as a .pfx attachment, not PEM text. It
        /// needs a non-empty UniqueID and a non-empty encrypted password; a password that decrypts
        /// to an empty string is rejected as well.
        /// </summary>
        private static HttpErrorCodeEnum GetCertificateAsPEM(EnterpriseWebMethodContext handlerContext)
        {
            Guid uniqueID;
            string password;
            if (handlerContext.TryGetRequestValue("UniqueID", out uniqueID) && uniqueID != Guid.Empty && handlerContext.TryGetRequestValue("pwd", out password) && !string.IsNullOrEmpty(password))
            {
                // The "pwd" value is sent asymmetrically encrypted and is decrypted here; the
                // plain password then protects the exported file.
                password = EncryptionProvider.Current.AsymmetricDecryptString(password);
                if (!string.IsNullOrEmpty(password))
                {
                    byte[] cert;
                    // An export that reports success but yields zero bytes is treated as failure,
                    // so the client never receives an empty attachment.
                    if ((ClientAdministrationFactory<PellaLor.Enterprise.Administration.IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).ExportSslCertificate(uniqueID, password, out cert) && cert.Length > 0)
                    {
                        handlerContext.ContentType = "application/x-pkcs12";
                        var s = Conversion.ToStringLookup(cert.Length);
                        var response = handlerContext.Response;
                        // Clearing the response first leaves only the certificate bytes in the
                        // body. The same length string is used for Content-Length and for the size
                        // in Content-Disposition, so a 2,500-byte export announces 2500 in both.
                        response.Clear();
                        response.Buffer = true;
                        response.BufferOutput = true;
                        response.AddHeader("Content-Length", s);
                        response.AddHeader("Content-Disposition", "attachment; filename=certificate.pfx; size=" + s);
                        response.BinaryWrite(cert);

                        // Caching and compression are turned off for this download, so the body
                        // sent matches the Content-Length header set above.
                        handlerContext.DisableBrowserCaching();
                        handlerContext.DisableCompression();

                        return HttpErrorCodeEnum.OK;
                    }
                }
            }

            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Reached by POST because it reads a JSON request describing the grid view. When the
        /// routing list has no certificate manager, an empty list is passed on so the grid shows no
        /// rows and the call does not fail.
        /// </summary>
        private static HttpErrorCodeEnum GetCertificateRequests(EnterpriseWebMethodContext handlerContext)
        {
            CertificateRequestsRequest request = JSONHelper.FromJSON<CertificateRequestsRequest>(handlerContext);
            List<CertificateKeyInfo> certificateKeyInfoList;
            RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
            SslCertificateManager manager = routingList.SslCertificateManager;
            if (manager != null)
            {
                certificateKeyInfoList = manager.CertificateKeyInfoList;
            }
            else
            {
                certificateKeyInfoList = new List<CertificateKeyInfo>(0);
            }
            return JSONHelper.
                OutputJSON(handlerContext, CertificateRequestsResponse.Create(request, certificateKeyInfoList, true, true));
        }

        /// <summary>
        /// The whole routing list goes to the response builder, which takes the certificate data it
        /// needs from it; no lookup or filtering is done here.
        /// </summary>
        private static HttpErrorCodeEnum GetCertificates(EnterpriseWebMethodContext handlerContext)
        {
            CertificatesRequest request = JSONHelper.FromJSON<CertificatesRequest>(handlerContext);
            RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
            return JSONHelper.
                OutputJSON(handlerContext, CertificatesResponse.Create(request, routingList, true, true));
        }

        /// <summary>
        /// A missing UniqueID falls back to the empty GUID and is rejected. A key info whose
        /// signing request text is null or empty also yields Not_Acceptable, so only real PEM text
        /// is returned, wrapped in a JSON object.
        /// </summary>
        private static HttpErrorCodeEnum GetCertificateSigningRequestAsPEM(EnterpriseWebMethodContext handlerContext)
        {
            Guid uniqueID = handlerContext.GetRequestValue("UniqueID", Guid.Empty);
            if (uniqueID != Guid.Empty)
            {
                RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
                SslCertificateManager manager = routingList.SslCertificateManager;
                if (manager != null)
                {
                    CertificateKeyInfo info = manager.GetCertificateKeyInfo(uniqueID);
                    if (info != null)
                    {
                        string result = info.CertificateSigningRequest;
                        if (!string.IsNullOrEmpty(result))
                        {
                            return JSONHelper.OutputJSON(handlerContext, new CertificateSigningRequestPEM(result));
                        }
                    }
                }
            }

            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Works as a toggle. Choosing a certificate that is not active makes it active; choosing
        /// the one that is already active clears the active policy. For example, with A active, a
        /// PUT for A leaves none active and a PUT for B makes B active. An ID with no policy gives
        /// Not_Acceptable.
        /// </summary>
        private static HttpErrorCodeEnum SetCertificateAsActive(EnterpriseWebMethodContext handlerContext)
        {
            Guid uniqueID;
            if (handlerContext.TryGetRequestValue("UniqueID", out uniqueID) && uniqueID != Guid.Empty)
            {
                RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
                SslCertificateManager manager = routingList.SslCertificateManager;
                ISslCertificatePolicy policy = manager.GetCertificatePolicy(uniqueID);
                if (policy != null)
                {
                    if (manager.ActiveCertificatePolicy == null || manager.ActiveCertificatePolicy.UniqueID != uniqueID)
                    {
                        manager.ActiveCertificatePolicy = policy;
                    }
                    else
                    {
                        manager.ActiveCertificatePolicy = null;
                    }

                    MailGatewayCacheManager.SetRoutingList(routingList);
                    return HttpErrorCodeEnum.No_Content;
                }
            }
            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Always answers 200 with a small HTML page whose script sets a data variable, so the
        /// upload form's target frame can read the outcome. A request that is not a POST, a count
        /// other than exactly one file, or a size outside the allowed range all produce data=null.
        /// </summary>
        private static HttpErrorCodeEnum UploadCertificate(EnterpriseWebMethodContext handlerContext)
        {
            string result = null;

            if (handlerContext.HttpVerb == Common.Net.Http.HttpVerbEnum.POST)
            {
                // Without a dataType value the default 1 is cast to FileDataTypeEnum, and that
                // value picks the branch in CreateUploadCertificateHtmlResponse.
                FileDataTypeEnum type = (FileDataTypeEnum)handlerContext.GetRequestValue("dataType", 1);
                int maxSize = handlerContext.GetRequestValue("maxDataSize", Int32.MaxValue);
                // A missing "pwd" value passes an empty string to the decryptor, and whatever
                // comes back is used as the certificate password.
                string password = EncryptionProvider.Current.AsymmetricDecryptString(handlerContext.GetRequestValue("pwd", String.Empty));

                HttpFileCollection httpFileCollection = handlerContext.Request.Files;
                if (httpFileCollection.Count == 1)
                {
                    HttpPostedFile file = httpFileCollection[0];
                    int length = file.ContentLength;
                    // The size must be above zero and strictly below maxDataSize. With maxDataSize
                    // 4096, a 4095-byte file is accepted and a 4096-byte file is not; without the
                    // value the limit is Int32.MaxValue.
                    if (length > 0 && length < maxSize)
                    {
                        result = CreateUploadCertificateHtmlResponse(type, file, password);
                    }
                }
            }
            // The serialized JSON is placed as a JavaScript literal into the script, and "null"
            // stands in when no result was produced.
            result = "<html><head><script type='text/javascript'>var data=" + (result ?? "null") + ";</script></head><body></body></html>";

            handlerContext.WriteContent(result);
            handlerContext.ContentType = "text/html";

            return HttpErrorCodeEnum.OK;
        }

	    /// <summary>
	    /// Only FileDataTypeEnum.File is handled. Any other type throws a JSONException carrying
	    /// Bad_Request, which UploadCertificate does not catch, so that request gets no HTML page.
	    /// The bool outcome of the import is wrapped in the upload response types and serialized.
	    /// </summary>
	    private static string CreateUploadCertificateHtmlResponse(FileDataTypeEnum dataType, HttpPostedFile file, string password)
	    {
	        bool result;
            switch (dataType)
	        {
	            case FileDataTypeEnum.File:
	                {
                        result = ProcessUploadCertificateFile(file, password);

                        var data = new UploadFileResponseData<CertificateUploadResponseData>(new CertificateUploadResponseData(result));

                        return Common.IO.Serialization.JSON.JSONSerializerConfiguration.Serialize(data, true, 2057);
	                }

	            default:
	                throw new Common.IO.Serialization.JSON.JSONException("Unknown file data type", HttpErrorCodeEnum.Bad_Request, false);
	        }
	    }

        /// <summary>
        /// Reads the whole upload into a buffer of ContentLength bytes and asks the admin
        /// interaction to validate it with the given password. Only a "passed" result goes on to
        /// the import; every other result, and a zero-length file, returns false.
        /// </summary>
        private static bool ProcessUploadCertificateFile(HttpPostedFile file, string password)
        {
            int fileSize = file.ContentLength;

            if (fileSize != 0)
            {
                var fileData = new byte[fileSize];

                using (Stream fileStream = file.InputStream)
                {
                    fileStream.Read(fileData, 0, fileSize);
                }

                string failureReason;
                CertificateHelper.CertificateValidationResultEnum validator = (ClientAdministrationFactory<PellaLor.Enterprise.Administration.IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).ValidateCertificate(fileData, password, out failureReason);
                if (validator == CertificateHelper.CertificateValidationResultEnum.passed)
                {
                    #region Certificate import (private key)

                    return ImportCertificate(fileData, password);

                    #endregion
                }
            }
            return false;
        }

        /// <summary>
        /// Imports the PFX into the certificate store through the admin interaction, then registers
        /// a store policy named by the subject of the certificate that carries the private key. Any
        /// exception in these steps becomes false. If a policy with that subject already exists,
        /// the method returns false after the store import has already run.
        /// </summary>
        private static bool ImportCertificate(byte[] pfxCertificate, string password)
        {
            try
            {
                if ((ClientAdministrationFactory<PellaLor.Enterprise.Administration.IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).ImportSslCertificateIntoStore(pfxCertificate, password))
                {
                    #region Add to list of SSL certificates
                    RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
                    if (routingList != null)
                    {
                        SslCertificateManager manager = routingList.SslCertificateManager;
                        if (manager != null)
                        {
                            // The PFX is opened a second time here only to find the certificate
                            // holding the private key, since its subject name is the key for the
                            // policy.
                            System.Security.Cryptography.X509Certificates.X509Certificate2Collection xc = CertificateHelper.GetCertificate(pfxCertificate, password);
                            System.Security.Cryptography.X509Certificates.X509Certificate2 selectedCert = CertificateHelper.GetCertificateContainingPrivateKey(xc);
                            // Policies are looked up by subject name string, so two certificates
                            // with the same subject map to one policy entry and the second adds
                            // nothing.
                            if (manager.GetCertificatePolicy(selectedCert.SubjectName.Name) == null)
                            {
                                // This is a brand new certificate and we didn't "see" it before so we need to add it
                                ISslCertificatePolicy policy = new SslStoreCertificatePolicy(selectedCert.SubjectName.Name);
                                manager.SslCertificatePolicyList.Add(policy);

                                // In case there is only one in list we activate it
                                if (manager.SslCertificatePolicyList.Count == 1) // This could be a bit fragile
                                {
                                    manager.ActiveCertificatePolicy = policy;
                                }

                                MailGatewayCacheManager.SetRoutingList(routingList);
                                return true;
                            }
                        }
                    }
                    #endregion
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Uses the same HTML envelope as UploadCertificate. It also requires a non-empty UniqueID
        /// naming the pending key info that the signed certificate belongs to; a missing ID gives
        /// data=null.
        /// </summary>
        private static HttpErrorCodeEnum UploadCertificateSigningRequest(EnterpriseWebMethodContext handlerContext)
        {
            string result = null;

            if (handlerContext.HttpVerb == Common.Net.Http.HttpVerbEnum.POST)
            {
                FileDataTypeEnum type = (FileDataTypeEnum)handlerContext.GetRequestValue("dataType", 1);
                int maxSize = handlerContext.GetRequestValue("maxDataSize", Int32.MaxValue);
                Guid uniqueID = handlerContext.GetRequestValue("UniqueID", Guid.Empty);

                if (uniqueID != Guid.Empty)
                {
                    HttpFileCollection httpFileCollection = handlerContext.Request.Files;
                    if (httpFileCollection.Count == 1)
                    {
                        HttpPostedFile file = httpFileCollection[0];
                        int length = file.ContentLength;
                        if (length > 0 && length < maxSize)
                        {
                            result = CreateHtmlResponse(type, file, uniqueID);
                        }
                    }
                }
            }

            result = "<html><head><script type='text/javascript'>var data=" + (result ?? "null") + ";</script></head><body></body></html>";

            handlerContext.WriteContent(result);
            handlerContext.ContentType = "text/html";

            return HttpErrorCodeEnum.OK;
        }

        /// <summary>
        /// Follows CreateUploadCertificateHtmlResponse, but passes the key info ID on to
        /// ProcessFile and wraps the result in the signing-request upload response type. Unknown
        /// data types throw Bad_Request in the same way.
        /// </summary>
        private static string CreateHtmlResponse(FileDataTypeEnum dataType, HttpPostedFile file, Guid certificateKeyInfoUniqueID)
        {
            bool result;
            switch (dataType)
            {
                case FileDataTypeEnum.File:
                    {
                        result = ProcessFile(file, certificateKeyInfoUniqueID);

                        var data = new UploadFileResponseData<CertificateSigningRequestUploadResponseData>(new CertificateSigningRequestUploadResponseData(result));

                        return Common.IO.Serialization.JSON.JSONSerializerConfiguration.Serialize(data, true, 2057);
                    }

                default:
                    throw new Common.IO.Serialization.JSON.JSONException("Unknown file data type", HttpErrorCodeEnum.Bad_Request, false);
            }
        }

        /// <summary>
        /// Joins a certificate issued for a stored signing request with the private key kept in
        /// that request's key info, then imports the result. The file type comes from its content,
        /// not its name: a zip archive or a single crt. Each failed step falls through to false;
        /// true is returned only after the import, the new policy, the removal of the key info and
        /// the save have all been done.
        /// </summary>
        private static bool ProcessFile(HttpPostedFile file, Guid certificateKeyInfoUniqueID)
        {
            int fileSize = file.ContentLength;

            if (fileSize != 0)
            {
                var fileData = new byte[fileSize];

                using (Stream fileStream = file.InputStream)
                {
                    fileStream.Read(fileData, 0, fileSize);
                }

                using (var stream = new MemoryStream(fileData))
                {
                    string extension;
                    // The extension found from the stream's leading bytes selects the branch
                    // below. Content that matches neither type skips everything and returns false.
                    if (new Common.IO.FileMagicNumbers("zip", "crt").DetermineExtension(stream, out extension))
                    {
                        var xc = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();
                        System.Security.Cryptography.X509Certificates.X509Certificate2 selectedCert = null;

                        var routingList = MailGatewayCacheManager.GetRoutingList(true);
                        var manager = routingList.SslCertificateManager;
                        if (manager != null)
                        {
                            var certificateKeyInfo = manager.GetCertificateKeyInfo(certificateKeyInfoUniqueID);
                            if (certificateKeyInfo != null)
                            {
                                // csrInfo holds the subject of the original request. It is
                                // compared with each certificate's SubjectName to find the
                                // certificate issued for this request.
                                var csrInfo = certificateKeyInfo.CertificateSigningRequestInfo;
                                switch (extension)
                                {
                                    case "zip":
                                        // Detection has already read from the stream, so it is
                                        // rewound before the zip reader starts at the archive
                                        // header.
                                        stream.Position = 0;
                                        using (var zipInputStream = new Common.IO.Compression.Zip.ZipInputStream(stream))
                                        {
                                            // Prevent dispose of supplied memory stream which must be disposed of outside scope
                                            zipInputStream.IsStreamOwner = false;

                                            Common.IO.Compression.Zip.ZipEntry zipEntry;
                                            // Walks every entry and skips directories, encrypted
                                            // entries and names not ending in .crt (case ignored).
                                            // Each remaining entry is read to its end as PEM text.
                                            while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                                            {
                                                if (zipEntry.IsFile)
                                                {
                                                    if (!zipEntry.IsCrypted)
                                                    {
                                                        if (zipEntry.Name.EndsWith(".crt", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            try
                                                            {
                                                                var sr = new StreamReader(zipInputStream);
                                                                string data = sr.ReadToEnd();

                                                                // Entries that do not parse as certificates end in
                                                                // the empty catch below, so one bad file in the
                                                                // archive does not stop the loop.
                                                                var x509Certificate2 = SslCertificateManager.GetDotNetCertificateFromPEM(data);
                                                                if (x509Certificate2 != null)
                                                                {
                                                                    //This code may seem weird but needed because .net 2.0 doesn't support exporting a
                                                                    //certificate and it's key, both of this related classes are sealed thus not extendable.
                                                                    if (csrInfo.Equals(x509Certificate2.SubjectName))
                                                                    {
                                                                        // The private key is stored as PEM in the key info.
                                                                        // BouncyCastle parses it into a key pair, and its
                                                                        // RSA private part is turned into a .NET RSA
                                                                        // provider.
                                                                        var oldManager = SslCertificateManager.PemReadData<Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair>(certificateKeyInfo.PrivateKey);
                                                                        var oldPrivateKey = (System.Security.Cryptography.RSACryptoServiceProvider)Org.BouncyCastle.Security.DotNetUtilities.ToRSA((Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)oldManager.Private);

                                                                        // A new provider is made in a key container named by
                                                                        // a fresh GUID, and the key is copied in as a CSP
                                                                        // blob that includes the private parameters; this
                                                                        // provider is the one set as the certificate's
                                                                        // PrivateKey.
                                                                        var cpsp = new System.Security.Cryptography.CspParameters(1, "Microsoft Strong Cryptographic Provider", Guid.NewGuid().ToString(), new System.Security.AccessControl.CryptoKeySecurity(), null);
                                                                        var newPrivateKey = new System.Security.Cryptography.RSACryptoServiceProvider(cpsp);
                                                                        newPrivateKey.ImportCspBlob(oldPrivateKey.ExportCspBlob(true));
                                                                        x509Certificate2.PrivateKey = newPrivateKey;

                                                                        selectedCert = x509Certificate2;
                                                                    }
                                                                    // Every parsed certificate is added to the
                                                                    // collection whether or not its subject matched, so
                                                                    // the other certificates in the archive are exported
                                                                    // alongside the issued one.
                                                                    xc.Add(x509Certificate2);

                                                                    // selectedCert is cleared at the end of each pass.
                                                                    // The final choice is made after the loop by finding
                                                                    // the certificate in the collection that holds a
                                                                    // private key, which only a matching certificate was
                                                                    // given above.
                                                                    selectedCert = null;
                                                                }
                                                            }
                                                            // Invalid certificate i.e. not a certificate file
                                                            catch (Exception)
                                                            {
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // An archive with no usable .crt entry leaves the
                                            // collection empty; this break leaves the switch with
                                            // selectedCert null, so the method returns false.
                                            if (xc.Count == 0)
                                            {
                                                break;
                                            }
                                            selectedCert = CertificateHelper.GetCertificateContainingPrivateKey(xc);
                                        }
                                        break;
                                    case "crt":
                                        // The whole file is decoded as UTF-8 PEM text. Only when
                                        // its subject matches the request is the key attached and
                                        // the collection replaced with that one certificate;
                                        // otherwise the collection stays empty and the check below
                                        // fails.
                                        var pem = System.Text.Encoding.UTF8.GetString(fileData);

                                        selectedCert = SslCertificateManager.GetDotNetCertificateFromPEM(pem);
                                        if (selectedCert != null &&
                                            csrInfo.Equals(selectedCert.SubjectName))
                                        {
                                            var keyPair = SslCertificateManager.PemReadData<Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair>(certificateKeyInfo.PrivateKey);
                                            var oldPrivateKey = (System.Security.Cryptography.RSACryptoServiceProvider)Org.BouncyCastle.Security.DotNetUtilities.ToRSA((Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)keyPair.Private);

                                            var cpsp = new System.Security.Cryptography.CspParameters(1, "Microsoft Strong Cryptographic Provider", Guid.NewGuid().ToString(), new System.Security.AccessControl.CryptoKeySecurity(), null);
                                            var newPrivateKey = new System.Security.Cryptography.RSACryptoServiceProvider(cpsp);
                                            newPrivateKey.ImportCspBlob(oldPrivateKey.ExportCspBlob(true));
                                            selectedCert.PrivateKey = newPrivateKey;
                                            xc = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection(selectedCert);
                                        }
                                        break;
                                }
                                // Both are needed: a chosen certificate, and a non-empty
                                // collection to export. A subject mismatch in the crt branch
                                // leaves selectedCert set but the collection empty.
                                if (selectedCert != null && xc.Count != 0)
                                {
                                    // A random password protects the PKCS#12 data only while it is
                                    // passed from the export to the store import.
                                    var password = Common.Security.Password.GeneratePassword();
                                    var pfxData = xc.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pkcs12, password);

                                    if (pfxData != null && pfxData.Length != 0)
                                    {
                                        // Only a successful store import leads to the policy
                                        // change below; a failed import returns false and leaves
                                        // the pending key info in place.
                                        if ((ClientAdministrationFactory<PellaLor.Enterprise.Administration.IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).ImportSslCertificateIntoStore(pfxData, password))
                                        {
                                            #region Add to list of SSL certificates
                                            // The routing list and its manager are read again
                                            // here, and that fresh copy is the one changed and
                                            // saved.
                                            routingList = MailGatewayCacheManager.GetRoutingList(true);
                                            if (routingList != null)
                                            {
                                                manager = routingList.SslCertificateManager;
                                                if (manager != null)
                                                {
                                                        // Unlike ImportCertificate, no lookup by subject is
                                                        // made first, so a policy is added for this subject
                                                        // even if one already exists.
                                                        ISslCertificatePolicy policy = new SslStoreCertificatePolicy(selectedCert.SubjectName.Name);
                                                        manager.SslCertificatePolicyList.Add(policy);

                                                        // In case there is only one in list we activate it
                                                        if (manager.SslCertificatePolicyList.Count == 1) // This could be a bit fragile
                                                        {
                                                            manager.ActiveCertificatePolicy = policy;
                                                        }
                                                        // The pending key info is removed once its
                                                        // certificate is in the store, so the request no
                                                        // longer shows in the pending list.
                                                        manager.RemoveCertificateKeyInfo(certificateKeyInfo.UniqueID);

                                                        MailGatewayCacheManager.SetRoutingList(routingList);

                                                        return true;
                                                }
                                            }
                                            #endregion
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

	    #endregion

        #region Outbounds

        /// <summary>
        /// The request must pass its own Validate. A non-empty UniqueID must name an existing
        /// entry, otherwise Not_Acceptable. A usergroup administrator gets a result only for their
        /// own usergroup; a domain admin always does; every other security type gets
        /// Not_Acceptable.
        /// </summary>
        private static HttpErrorCodeEnum ValidateOutboundConnectorState(EnterpriseWebMethodContext handlerContext)
        {
            ValidateOutboundConnectorStateRequest request =
                JSONHelper.FromJSON<ValidateOutboundConnectorStateRequest>(handlerContext);
            if (request.Validate())
            {
                if (request.UniqueID != Guid.Empty)
                {
                    RoutingEntry entry = MailGatewayCacheManager.GetRoutingList(true).GetByUniqueID(request.UniqueID);
                    if (entry == null)
                    {
                        return HttpErrorCodeEnum.Not_Acceptable;
                    }
                }
                switch (handlerContext.UserSecurityType)
                {
                    case SecurityTypeEnum.UsergroupAdministrator:
                        if (handlerContext.UsergroupID == handlerContext.UserUsergroupID)
                        {
                            return JSONHelper.OutputJSON(handlerContext, new ValidateOutboundConnectorStateResponse(CheckRouting(request)));
                        }
                        break;

                    case SecurityTypeEnum.DomainAdmin:
                        return JSONHelper.OutputJSON(handlerContext, new ValidateOutboundConnectorStateResponse(CheckRouting(request)));
                }
            }
            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// An empty UniqueID means the connector is not saved yet, so it is checked by address and
        /// port; otherwise the stored entry is checked by its ID.
        /// </summary>
        private static RoutingStateEnum CheckRouting(ValidateOutboundConnectorStateRequest request)
        {
            if(request.UniqueID == Guid.Empty)
            {
                return CheckRouting(request.Address, request.Port);
            }
            else
            {
                return CheckRouting(request.UniqueID);
            }
        }

        /// <summary>
        /// Checks a saved entry by handing its UniqueID to the ID overload.
        /// </summary>
        private static RoutingStateEnum CheckRouting(RoutingEntry entry)
        {
            return CheckRouting(entry.UniqueID);
        }

        /// <summary>
        /// The admin interaction's bool is mapped to Routed or Unrouted, so these overloads never
        /// return Unknown.
        /// </summary>
        private static RoutingStateEnum CheckRouting(Guid uniqueID)
        {
            return (ClientAdministrationFactory<PellaLor.Enterprise.Administration.IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).CheckRouting(uniqueID) ? RoutingStateEnum.Routed : RoutingStateEnum.Unrouted;
        }

        /// <summary>
        /// Same mapping as the ID overload, for an address and port that have no saved entry.
        /// </summary>
        private static RoutingStateEnum CheckRouting(string address, ushort port)
        {
            return (ClientAdministrationFactory<PellaLor.Enterprise.Administration.IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).CheckRoutingAddress(address, port) ? RoutingStateEnum.Routed : RoutingStateEnum.Unrouted;
        }

        /// <summary>
        /// Validation here is deserialization alone: a body that parses into a
        /// BackendAddressNetworkRange is echoed back as JSON. Any exception is replaced by a
        /// JSONException with localized text and Not_Acceptable; the text's placeholder is filled
        /// with an empty string and the result trimmed.
        /// </summary>
        private static HttpErrorCodeEnum ValidateOutboundConnectorBackendNetworkEntry(EnterpriseWebMethodContext handlerContext)
        {
            try
            {
                RoutingEntry.BackendAddressNetworkRange info = JSONHelper.FromJSON<RoutingEntry.BackendAddressNetworkRange>(handlerContext);
                return JSONHelper.OutputJSON(handlerContext, info);
            }
            catch (Exception)
            {
                throw new Common.IO.Serialization.JSON.JSONException(string.Format(MailGatewayConfigureRouteTextResource.GetText(handlerContext.LanguageID, 41), "").Trim(), HttpErrorCodeEnum.Not_Acceptable, false);
            }
        }

        /// <summary>
        /// Answers No_Content when the request is valid and the domain is claimed by no other
        /// routing entry; every other case throws a localized JSONException carrying
        /// Not_Acceptable.
        /// </summary>
        private static HttpErrorCodeEnum ValidateOutboundConnectorDomain(EnterpriseWebMethodContext handlerContext)
        {
            ValidateOutboundConnectorDomainRequest request =
                JSONHelper.FromJSON<ValidateOutboundConnectorDomainRequest>(handlerContext);
            if (request.Validate() && ValidateOutboundRouteDomains(request.UniqueID, request.Domain))
            {
                return HttpErrorCodeEnum.No_Content;
            }
            throw new Common.IO.Serialization.JSON.JSONException(MailGatewayConfigureRouteTextResource.GetText(handlerContext.LanguageID, 31), HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Refused for the global usergroup and for entries that fail Validate. Only LocalDelivery
        /// entries must have domains that no other entry claims. A client-supplied UniqueID that
        /// matches an existing entry is refused; otherwise the ID is replaced with a new GUID
        /// before the entry is added and saved.
        /// </summary>
        private static HttpErrorCodeEnum CreateConnector(EnterpriseWebMethodContext handlerContext)
        {
            RoutingEntry entry = JSONHelper.FromJSON<RoutingEntry>(handlerContext);
            if (handlerContext.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID && entry.Validate())
            {
                if (entry.Type != RoutingTypeEnum.LocalDelivery || ValidateOutboundRouteDomains(entry))
                {
                    RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
                    RoutingEntry existing = routingList.GetByUniqueID(entry.UniqueID);
                    if (existing == null)
                    {
                        entry.UniqueID = Guid.NewGuid();
                        routingList.Add(entry);
                        MailGatewayCacheManager.SetRoutingList(routingList);

                        // For LocalDelivery entries a routing check is run after the save; the
                        // response is No_Content whether the check reports Routed or Unrouted.
                        if (entry.Type == RoutingTypeEnum.LocalDelivery)
                        {
                            CheckRouting(entry);
                        }

                        return HttpErrorCodeEnum.No_Content;
                    }
                }
            }
            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Checks every domain of the entry against all entries, leaving out the entry itself.
        /// </summary>
        private static bool ValidateOutboundRouteDomains(RoutingEntry entry)
        {
            return ValidateOutboundRouteDomains(entry.UniqueID, entry.Domains);
        }

        private static bool ValidateOutboundRouteDomains(Guid uniqueID, WildcardList domains)
        {
            // The routing list is fetched once and reused for each domain. An empty domain list
            // passes, and the first clash stops the loop with false.
            RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);

            foreach (string domain in domains)
            {
                if (!ValidateOutboundRouteDomains(uniqueID, domain, routingList))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool ValidateOutboundRouteDomains(Guid uniqueID, string domain)
        {
            return ValidateOutboundRouteDomains(uniqueID, domain, MailGatewayCacheManager.GetRoutingList(true));
        }

        /// <summary>
        /// A domain fails when any entry with a different UniqueID lists it. For example, if entry
        /// X holds a.com, checking a.com for entry Y fails, while checking it for X passes, so an
        /// update can keep its own domains.
        /// </summary>
        private static bool ValidateOutboundRouteDomains(Guid uniqueID, string domain, RoutingList routingList)
        {
            foreach (RoutingEntry entry in routingList)
            {
                if (entry.Domains.Contains(domain, false) && entry.UniqueID != uniqueID)
                {
                    return false;
                }
            }
            return true;
        }

        #region Unneccessary
        private static bool ValidateOutboundRouteDomainsAgainstUsergroup(Guid usergroupID, WildcardList domainList)
        {
            return true;
        }

        private static bool ValidateOutboundRouteDomainsAgainstUsergroup(Guid usergroupID, string domain)
        {
            return true;
        }

        private static bool ValidateOutboundRouteDomainsAgainstUsergroup(IUsergroup usergroup, WildcardList domainList)
        {
            return true;
        }

        private static bool ValidateOutboundRouteDomainsAgainstUsergroup(IUsergroup usergroup, string domain)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Reads the lowercase "uniqueID" key, unlike the certificate handlers. Remove is called
        /// without a lookup, so any non-empty ID gets No_Content even if no entry had it.
        /// </summary>
        private static HttpErrorCodeEnum DeleteConnector(EnterpriseWebMethodContext handlerContext)
        {
            Guid uniqueID = handlerContext.GetRequestValue("uniqueID", Guid.Empty);
            if (uniqueID != Guid.Empty)
            {
                RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
                routingList.Remove(uniqueID);
                MailGatewayCacheManager.SetRoutingList(routingList);

                return HttpErrorCodeEnum.No_Content;
            }
            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Only the type values 0 and 1 are accepted; the value is cast through byte to
        /// RoutingTypeEnum. A new RoutingEntry of that type is returned so the client starts from
        /// its default values.
        /// </summary>
        private static HttpErrorCodeEnum GetConnectorTemplate(EnterpriseWebMethodContext handlerContext)
        {
            int routingType;
            if (handlerContext.TryGetRequestValue("type", out routingType))
            {
                if (routingType == 0 || routingType == 1)
                {
                    var template = new RoutingEntry();
                    template.Type = (RoutingTypeEnum) ((byte) routingType);
                    return JSONHelper.OutputJSON(handlerContext, template);
                }
            }
            return HttpErrorCodeEnum.Not_Acceptable;
        }

        private static HttpErrorCodeEnum GetRoutings(EnterpriseWebMethodContext handlerContext)
        {
            RoutingsGridDataRequest request = DataGridDataRequest.Create<RoutingsGridDataRequest>(handlerContext);
            // Every entry of the type is listed (the state Unknown is the filter All); no routing
            // check is run while the grid is built.
            List<RoutingEntry> routings = MailGatewayCacheManager.GetRoutingList(true).GetRouteEntries(request.RoutingType, RoutingStateEnum.Unknown);
            // The edit and create flags are worked out per routing type and passed to the grid,
            // which uses them to decide what the current user may do.
            return JSONHelper.OutputJSON(handlerContext, RoutingsDatagridDataList.Create(request, routings, CanEditRouting(handlerContext, request.RoutingType), CanCreateRouting(handlerContext, request.RoutingType)));
        }

        /// <summary>
        /// True only for a domain admin, and only for DirectSMTP and LocalDelivery routings; every
        /// other type cannot be created from this grid.
        /// </summary>
        private static bool CanCreateRouting(EnterpriseWebMethodContext handlerContext, RoutingTypeEnum routingType)
        {
            if (handlerContext.UserSecurityType == SecurityTypeEnum.DomainAdmin)
            {
                switch (routingType)
                {
                    case RoutingTypeEnum.DirectSMTP:
                    case RoutingTypeEnum.LocalDelivery:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as CanCreateRouting, kept as a separate method so that editing and creating
        /// can follow different rules.
        /// </summary>
        private static bool CanEditRouting(EnterpriseWebMethodContext handlerContext, RoutingTypeEnum routingType)
        {
            if (handlerContext.UserSecurityType == SecurityTypeEnum.DomainAdmin)
            {
                switch (routingType)
                {
                    case RoutingTypeEnum.DirectSMTP:
                    case RoutingTypeEnum.LocalDelivery:
                        return true;
                }
            }
            return false;
        }

        private static HttpErrorCodeEnum GetServerIPAddresses(EnterpriseWebMethodContext handlerContext)
        {
            var list = new List<string>((ClientAdministrationFactory<PellaLor.Enterprise.Administration.IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).GetServerIPAddresses());
            if (!list.Contains("0.0.0.0"))
            {
                list.Insert(0, "0.0.0.0");
            }
            return JSONHelper.OutputJSON(handlerContext, new ServerIPAddressInformation(list));
        }

        /// <summary>
        /// The posted entry's ID must already exist. The stored entry is replaced by removing it
        /// and adding the posted one. The domain check leaves out the entry's own ID, so domains it
        /// already holds pass.
        /// </summary>
        private static HttpErrorCodeEnum UpdateConnector(EnterpriseWebMethodContext handlerContext)
        {
            RoutingEntry entry = JSONHelper.FromJSON<RoutingEntry>(handlerContext);
            if (entry.Validate() && (entry.Type != RoutingTypeEnum.LocalDelivery || ValidateOutboundRouteDomains(entry)))
            {
                RoutingList routingList = MailGatewayCacheManager.GetRoutingList(true);
                RoutingEntry existing = routingList.GetByUniqueID(entry.UniqueID);
                if (existing != null)
                {
                    routingList.Remove(existing);
                    routingList.Add(entry);
                    MailGatewayCacheManager.SetRoutingList(routingList);

                    // As in CreateConnector, LocalDelivery entries get a routing check after the
                    // save, and the reply is No_Content either way.
                    if (entry.Type == RoutingTypeEnum.LocalDelivery)
                    {
                        CheckRouting(entry);
                    }

                    return HttpErrorCodeEnum.No_Content;
                }
            }
            return HttpErrorCodeEnum.Not_Acceptable;
        }
        #endregion

        /// <summary>
        /// Dispatches first on the context name and then on the HTTP verb. An unknown name gets
        /// Not_Found and a known name with the wrong verb gets Method_Not_Allowed. The routings
        /// name has no verb switch, so any verb reaches GetRoutings. The list reads for
        /// certificates and certificate requests use POST because their handlers read a JSON body.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            string actionName = handlerContext.ContextName;
            switch (actionName)
            {
	              case METHOD_ROUTINGS:
                {
                    return GetRoutings(handlerContext);
                }

                // Connector create, update and delete share one name and differ only in verb:
                // POST, PUT and DELETE.
                case METHOD_ROUTINGCONNECTOR:
	              {
                    switch (handlerContext.HttpVerb)
		                {
			                case Common.Net.Http.HttpVerbEnum.POST:
				                return CreateConnector(handlerContext);
			                case Common.Net.Http.HttpVerbEnum.PUT:
				                return UpdateConnector(handlerContext);
			                case Common.Net.Http.HttpVerbEnum.DELETE:
				                return DeleteConnector(handlerContext);
			                default:
				                return HttpErrorCodeEnum.Method_Not_Allowed;
		                }
	              }

	              case METHOD_SERVER_IPADDRESSES:
		            {
			            return GetServerIPAddresses(handlerContext);
		            }

	              case METHOD_CONNECTOR_TEMPLATE:
                {
                    switch (handlerContext.HttpVerb)
                    {
                        case Common.Net.Http.HttpVerbEnum.GET:
                            return GetConnectorTemplate(handlerContext);
                        default:
                            return HttpErrorCodeEnum.Method_Not_Allowed;
                    }
                }

	              case METHOD_VALIDATE_OUTBOUND_CONNECTOR_DOMAIN:
		            {
			            switch (handlerContext.HttpVerb)
			            {
				            case Common.Net.Http.HttpVerbEnum.POST:
					            return ValidateOutboundConnectorDomain(handlerContext);

				            default:
					            return HttpErrorCodeEnum.Method_Not_Allowed;
			            }
		            }

	              case METHOD_VALIDATE_OUTBOUND_CONNECTOR_BACKEND_NETWORK_ENTRY:
		            {
			            switch (handlerContext.HttpVerb)
			            {
				            case Common.Net.Http.HttpVerbEnum.POST:
					            return ValidateOutboundConnectorBackendNetworkEntry(handlerContext);

				            default:
					            return HttpErrorCodeEnum.Method_Not_Allowed;
			            }
		            }

                case METHOD_OUTBOUND_CONNECTOR_STATE:
                {
                    switch (handlerContext.HttpVerb)
                    {
                        case Common.Net.Http.HttpVerbEnum.POST:
                            return ValidateOutboundConnectorState(handlerContext);

                        default:
                            return HttpErrorCodeEnum.Method_Not_Allowed;
                    }
                }

                case METHOD_CERTIFICATE_REQUESTS:
                {
                    switch (handlerContext.HttpVerb)
                    {
                        case Common.Net.Http.HttpVerbEnum.POST:
                            return GetCertificateRequests(handlerContext);

                        default:
                            return HttpErrorCodeEnum.Method_Not_Allowed;
                    }
                }

                // The signing-request name covers three operations: GET returns the PEM, POST
                // creates a new request, and DELETE removes a pending one.
                case METHOD_CERTIFICATE_SIGNING_REQUEST:
                {
                    switch(handlerContext.HttpVerb)
                    {
                        case Common.Net.Http.HttpVerbEnum.GET:
                            return GetCertificateSigningRequestAsPEM(handlerContext);

                        case Common.Net.Http.HttpVerbEnum.POST:
                            return CreateCertificateSigningRequest(handlerContext);

                        case Common.Net.Http.HttpVerbEnum.DELETE:
                            return DeleteCertificateSigningRequest(handlerContext);

                        default:
                            return HttpErrorCodeEnum.Method_Not_Allowed;
                    }
                }

                case METHOD_CERTIFICATE_SIGNING_REQUEST_UPLOAD:
                {
                    switch (handlerContext.HttpVerb)
                    {
                        case Common.Net.Http.HttpVerbEnum.POST:
                            return UploadCertificateSigningRequest(handlerContext);

                        default:
                            return HttpErrorCodeEnum.Method_Not_Allowed;
                    }
                }

                case METHOD_CERTIFICATES:
                {
                    switch (handlerContext.HttpVerb)
                    {
                        case Common.Net.Http.HttpVerbEnum.POST:
                            return GetCertificates(handlerContext);

                        default:
                            return HttpErrorCodeEnum.Method_Not_Allowed;
                    }
                }

                // For one certificate, GET downloads it as a .pfx, POST uploads one, PUT toggles
                // it as the active policy, and DELETE removes its policy.
                case METHOD_CERTIFICATE:
                {
                    switch (handlerContext.HttpVerb)
                    {
                        case Common.Net.Http.HttpVerbEnum.GET:
                            return GetCertificateAsPEM(handlerContext);

                        case Common.Net.Http.HttpVerbEnum.POST:
                            return UploadCertificate(handlerContext);

                        case Common.Net.Http.HttpVerbEnum.PUT:
                            return SetCertificateAsActive(handlerContext);

                        case Common.Net.Http.HttpVerbEnum.DELETE:
                            return DeleteCertificate(handlerContext);

                        default:
                            return HttpErrorCodeEnum.Method_Not_Allowed;
                    }
                }
                
                default:
                    return HttpErrorCodeEnum.Not_Found;
            }
        }

        #region WebMethod list and required security type.

        /// <summary>
        /// A new array is built on each read and must list exactly the names handled in
        /// ProcessRequestCallback.
        /// </summary>
        public override string[] SupportedWebMethodNames
        {
            get
            {
                return new string[]
                           {
		                        METHOD_ROUTINGS, 
                                METHOD_ROUTINGCONNECTOR, 
                                METHOD_SERVER_IPADDRESSES, 
                                METHOD_CONNECTOR_TEMPLATE, 
                                METHOD_VALIDATE_OUTBOUND_CONNECTOR_DOMAIN, 
                                METHOD_VALIDATE_OUTBOUND_CONNECTOR_BACKEND_NETWORK_ENTRY, 
                                METHOD_OUTBOUND_CONNECTOR_STATE, 
                                METHOD_CERTIFICATE_REQUESTS,
                                METHOD_CERTIFICATE_SIGNING_REQUEST,
                                METHOD_CERTIFICATE_SIGNING_REQUEST_UPLOAD,
                                METHOD_CERTIFICATES,
                                METHOD_CERTIFICATE
                           };
            }
        }

        /// <summary>
        /// Declares domain administrator as the security type these web methods require.
        /// </summary>
        public override SecurityTypeEnum RequiredSecurityType
        {
            get { return SecurityTypeEnum.DomainAdmin; }
        }

        /// <summary>
        /// Declares that every web method here needs an authenticated user.
        /// </summary>
        public override bool RequiresAuthentication
        {
            get { return true; }
        }

        #endregion
    }
}
