/*
 * Extends the utility file service with the IPAddressList file type. It adds export, the text-type
 * check, reading posted JSON and the upload response for IPAddressListFileData. Every other data
 * type is passed to the base implementation, so each override adds one case and delegates the
 * rest.
 */
using System.IO;
using System.Web;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Policy.Filter.IPAddress;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;
using PellaLor.Common.Web;
using PellaLor.Common.Web.WebMethods.Utility.JSON;
using PellaLor.Common.Net.Http;

namespace PellaLor.Common.Web.Plugins.Filters.IPAddress.Web.WebMethods
{
    /// <summary>
    /// Handles requests to the utility service
    /// </summary>
    public sealed class IPAddressFilterUtilityWebMethodHandler<TREQUESTCONTEXT> : PellaLor.Common.Web.WebMethods.Utility.UtilityWebMethodHandler<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        /// <summary>
        /// Only IPAddressList is handled here; ProcessExportFileRequest is typed to
        /// IPAddressListFileData.
        /// </summary>
        protected override HttpErrorCodeEnum ExportFile(TREQUESTCONTEXT handlerContext, FileDataTypeEnum dataType)
        {
            switch(dataType)
            {
                case FileDataTypeEnum.IPAddressList: return ProcessExportFileRequest<IPAddressListFileData>(handlerContext);
                default: return base.ExportFile(handlerContext, dataType);
            }
        }

        /// <summary>
        /// Adds IP address lists to whatever the base already treats as text data.
        /// </summary>
        protected override bool IsTextData<TFILEDATA>(FileDataBase<TFILEDATA> data)
        {
            return data is IPAddressListFileData || base.IsTextData(data);
        }

        /// <summary>
        /// Chooses the reader by comparing the generic argument exactly with IPAddressListFileData;
        /// every other type goes to the base.
        /// </summary>
        protected override FileDataBase<TFILEDATA> DeserializePostData<TFILEDATA>(TREQUESTCONTEXT handlerContext)
        {
            if (typeof(TFILEDATA) == typeof(IPAddressListFileData))
            {
                return JSONHelper.FromJSON<IPAddressListFileData>(handlerContext) as FileDataBase<TFILEDATA>;
            }
            return base.DeserializePostData<TFILEDATA>(handlerContext);
        }

        /// <summary>
        /// Builds IPAddressListFileData from the uploaded file's lines, wraps it in an upload
        /// response and serializes that to a JSON string with fixed arguments.
        /// </summary>
        protected override string CreateHtmlResponse(FileDataTypeEnum dataType, HttpPostedFile file)
        {
            if (dataType == FileDataTypeEnum.IPAddressList)
            {
                IPAddressListFileData data = IPAddressListFileData.Create(file);
                UploadFileResponseData<IPAddressListFileData> response = new UploadFileResponseData<IPAddressListFileData>(data);
                return JSONSerializerConfiguration.Serialize(response, true, 2057);
            }

            return base.CreateHtmlResponse(dataType, file);
        }
    }
}
