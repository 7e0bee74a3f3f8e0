namespace PellaLor.MailGateway.Hosted
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using PellaLor.Common;
    using PellaLor.Common.Datatypes;

    /// <summary>
    /// Hosted Trial Solution normal response.
    /// </summary>
    internal sealed class HostedTrialSolutionXmlResponse
    {
        #region Constructor

        /// <summary>
        /// The constructor
        /// </summary>
        public HostedTrialSolutionXmlResponse()
        {
            _errorMessageCache = new List<string>(16);
            _id = Guid.Empty;
            _listInfoMessages = new List<Pair<int, string>>(4);
            _listErrorMessages = new List<Pair<int, string>>(4);
            // Each response gets its own id, written into every cached error line so lines from
            // one request can be grouped.
            _id = Guid.NewGuid();
        }

        /// <summary>
        /// The constructor
        /// </summary>
        public HostedTrialSolutionXmlResponse(int type) : this()
        {
            _type = type;
        }

        #endregion Constructor

        #region Fields

        private readonly List<Pair<int, string>> _listInfoMessages;

        private readonly List<Pair<int, string>> _listErrorMessages;

        private List<HostedTrialSolutionDomainData> _listDomains;

        private readonly List<string> _errorMessageCache;

        private bool _success;

        private Guid _id;

        private int _type;

        #endregion Fields

        #region Methods

        internal void WriteErrorMsg(int code, string content)
        {
            _listErrorMessages.Add(new Pair<int, string>(code, content));
        }

        internal void WriteInfoMsg(int code, string content)
        {
            _listInfoMessages.Add(new Pair<int, string>(code, content));
        }

        internal void WriteSuccess()
        {
            _success = true;
        }

        internal string GenerateOutputXml()
        {
            string serializedContent = string.Empty;
            try
            {
                XmlDocument output = new XmlDocument();

                // Add xml type declaration.
                XmlNode node = output.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                XmlDeclaration declaration = node as XmlDeclaration;
                declaration.Encoding = "utf-8";
                // The declaration is appended before the Response root so it comes first in the
                // output.
                output.AppendChild(node);

                // Create and default configuration element.
                XmlNode xmlResponse = output.CreateElement("Response");

                XmlNode xmlMessages = output.CreateElement("Messages");

                // Declare success node
                XmlNode xmlNodeSuccess = output.CreateElement("Success");
                // Success is written as 1 or 0 and always comes before Messages and Domains.
                xmlNodeSuccess.InnerText = _success ? "1" : "0";
                xmlResponse.AppendChild(xmlNodeSuccess);

                // Add error messages
                if (_listErrorMessages.Count != 0)
                {
                    // Only the first queued error is emitted, as one Message element, even when
                    // several were written.
                    XmlNode xmlMessage = output.CreateElement("Message");

                    XmlNode xmlType = output.CreateElement("Type");
                    XmlNode xmlCode = output.CreateElement("Code");
                    XmlNode xmlContent = output.CreateElement("Content");

                    foreach (Pair<int, string> entry in _listErrorMessages)
                    {
                        // Message type = error as only errors may exist.
                        xmlType.InnerText = "Error";

                        xmlCode.InnerText = entry.First.ToString();
                        xmlContent.InnerText = entry.Second;

                        // Exit foreach loop, we only need 1 error msg.
                        break;
                    }
                    xmlMessage.AppendChild(xmlType);
                    xmlMessage.AppendChild(xmlCode);
                    xmlMessage.AppendChild(xmlContent);
                    xmlMessages.AppendChild(xmlMessage);
                }

                // Add info messages
                if (_listInfoMessages.Count != 0)
                {
                    // Every info message gets its own Message element, placed after the error one.
                    foreach (Pair<int, string> entry in _listInfoMessages)
                    {
                        XmlNode xmlMessage = output.CreateElement("Message");

                        XmlNode xmlType = output.CreateElement("Type");
                        XmlNode xmlCode = output.CreateElement("Code");
                        XmlNode xmlContent = output.CreateElement("Content");

                        xmlType.InnerText = "Info";
                        xmlCode.InnerText = entry.First.ToString();
                        xmlContent.InnerText = entry.Second;

                        xmlMessage.AppendChild(xmlType);
                        xmlMessage.AppendChild(xmlCode);
                        xmlMessage.AppendChild(xmlContent);
                        xmlMessages.AppendChild(xmlMessage);
                    }
                }

                // Apply messages, if any.
                if (_listErrorMessages.Count != 0 || _listInfoMessages.Count != 0)
                {
                    // When there are no messages at all, the empty Messages element is left out.
                    xmlResponse.AppendChild(xmlMessages);
                }

                // Add domains/IPs.
                if (_listErrorMessages.Count == 0 && _listDomains != null && _listDomains.Count != 0)
                {
                    // Domains are written only when no error message was queued; a null or empty
                    // list also leaves the element out.
                    XmlNode xmlDomains = output.CreateElement("Domains");
                    foreach (HostedTrialSolutionDomainData entry in _listDomains)
                    {
                        XmlNode xmlDomain = output.CreateElement("Domain");

                        XmlNode xmlName = output.CreateElement("Name");
                        XmlNode xmlIp = output.CreateElement("IP");
                        XmlNode xmlValid = output.CreateElement("Valid");

                        xmlName.InnerText = entry.DomainName;
                        xmlIp.InnerText = entry.IP;
                        // Valid is written as a number, so true gives "1" and false gives "0".
                        xmlValid.InnerText = Convert.ToInt32(entry.Valid).ToString();

                        xmlDomain.AppendChild(xmlName);
                        xmlDomain.AppendChild(xmlIp);
                        xmlDomain.AppendChild(xmlValid);

                        xmlDomains.AppendChild(xmlDomain);
                    }
                    xmlResponse.AppendChild(xmlDomains);
                }

                // Add root node
                output.AppendChild(xmlResponse);

                // InnerXml holds the declaration followed by the root, for example a response with
                // no messages gives Response containing only Success.
                serializedContent = output.InnerXml;
            }
            catch(Exception ex)
            {
                // Failures are not thrown; they go to the error cache and the caller receives an
                // empty string, so check ContainsErrors.
                LogError(" :: GenerateOutputXml :: " + ex.Message);
            }
            return serializedContent;
        }

        internal void WriteDomains(List<HostedTrialSolutionDomainData> domainsMxRecords)
        {
            // The list is kept by reference, so changes the caller makes before GenerateOutputXml
            // appear in the output.
            _listDomains = domainsMxRecords;
        }

        internal void LogError(string msg)
        {
            // Each cached line is timestamp, tab, response id, tab, message.
            _errorMessageCache.Add(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff") + "\t" + _id + "\t" + msg);
        }

        internal bool ContainsErrors
        {
            get
            {
                // True once LogError has run, including after a failed GenerateOutputXml; messages
                // from WriteErrorMsg do not count here.
                return (_errorMessageCache.Count != 0);
            }
        }

        private void WriteLogFile()
        {}

        #endregion Methods
    }
}
