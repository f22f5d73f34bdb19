#region NAMESPACES

using System.Web.Services.Protocols;
using System.Xml;
using System.Web.Services;

#endregion

namespace cyreVex.ExceptionHandler
{
    /// <summary>
    /// Creates and handles the SOAP Exceptions.
    /// </summary>
    public class vaCustomSoapException
    {
		#region Members

        private bool IsBusinessValidation;
        private string ErrorMessage = string.Empty;
        private string CustomExceptionDetails = string.Empty;
        private string ExcepSource = string.Empty;

		#endregion

        #region Constructor

        public vaCustomSoapException()
        { }

		#endregion

      
        /// <summary>
        /// Raises the SOAP Exception
        /// </summary>
        /// <param name="webServiceURI">Namespace of the class in WebMethodAttribute.</param>
        /// <param name="vaException">Object containing the exception details.</param>
        /// <returns></returns>
        public SoapException RaiseException(string webServiceURI, vaCustomException vaException)
        {
            // Business validation errors are reported as client faults, all others as server faults.
            XmlQualifiedName faultCodeLocation = null;

            // The fault code carries the business-validation flag across the wire, since
            // HandleSoapException rebuilds it only from the code name.
            if (vaException.BusinessValidation)
            {
                faultCodeLocation = SoapException.ClientFaultCode;
            }
            else
            {
                faultCodeLocation = SoapException.ServerFaultCode;
            }

            XmlDocument xmlDoc = new XmlDocument();

            // The wrapper must use the standard SOAP detail element name and namespace, or the
            // SoapException constructor rejects it as the detail node.
            XmlNode rootNode = xmlDoc.CreateNode(XmlNodeType.Element,
                                                  SoapException.DetailElementName.Name,
                                                  SoapException.DetailElementName.Namespace);

            // The child elements use webServiceURI as their namespace, so the client must query
            // with that same namespace.
            XmlNode detailNode = xmlDoc.CreateNode(XmlNodeType.Element, "ExceptionMessage", webServiceURI);

            XmlNode exceptionCustomMessage = xmlDoc.CreateNode(XmlNodeType.Element, "CustomMessage", webServiceURI);
            exceptionCustomMessage.InnerText = vaException.CustomMessage;

            XmlNode exceptionCustomDetails = xmlDoc.CreateNode(XmlNodeType.Element, "CustomErrorDetails", webServiceURI);
            exceptionCustomDetails.InnerText = vaException.CustomErrorDetails;

            XmlNode exceptionSource = xmlDoc.CreateNode(XmlNodeType.Element, "ExceptionSource", webServiceURI);
            exceptionSource.InnerText = vaException.ExceptionSource;

            detailNode.AppendChild(exceptionCustomMessage);
            detailNode.AppendChild(exceptionCustomDetails);
            detailNode.AppendChild(exceptionSource);

            // The order under ExceptionMessage does not matter to HandleSoapException, which
            // selects each child by name.
            rootNode.AppendChild(detailNode);


            // The message is CustomMessage, so for system errors the client sees the prefixed text
            // built in vaCustomException, not the raw exception message.
            SoapException newSoapException = new SoapException(vaException.CustomMessage,
                                                                faultCodeLocation,
                                                                webServiceURI,
                                                                rootNode
                                                                );
            return newSoapException;
        }

        /// <summary>
        /// Used for Client processing of the Soap Exception
        /// Will get the Custom exception details 
        /// </summary>
        /// <param name="vaSoapException">Soap Exception object.</param>
        public void HandleSoapException(SoapException vaSoapException)
        {
            // Load the detail node xml into an XmlDocument
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the parser from fetching external entities or DTDs named in
            // the fault detail received from the service.
            doc.XmlResolver = null;

            // Detail is null when the fault was not built by RaiseException, so this line throws
            // for such faults.
            doc.LoadXml(vaSoapException.Detail.OuterXml);

            // Create an XMLNamespaceManager to resolve the namespace.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            // The namespace is the webServiceURI passed to RaiseException on the service side,
            // which the ExceptionMessage element under the detail carries.
            nsmgr.AddNamespace("excepNS", doc.DocumentElement.FirstChild.NamespaceURI);

            // Get the root element (the one we set with our custom namespace)
            XmlNode rootNode = doc.DocumentElement.SelectSingleNode("excepNS:ExceptionMessage", nsmgr);

            ErrorMessage = rootNode.SelectSingleNode("excepNS:CustomMessage", nsmgr).InnerText;
            CustomExceptionDetails = rootNode.SelectSingleNode("excepNS:CustomErrorDetails", nsmgr).InnerText;
            ExcepSource = rootNode.SelectSingleNode("excepNS:ExceptionSource", nsmgr).InnerText;
            // RaiseException maps business validation to ClientFaultCode, whose local name is
            // "Client"; any other fault code reads back as a system error.
            IsBusinessValidation = vaSoapException.Code.Name == "Client";

        }


        #region Properties

        /// <summary>
        /// The properties stay empty, or false, until HandleSoapException has run.
        /// </summary>
        public string CustomMessage
        {
            get { return ErrorMessage; }
        }

        public bool BusinessValidation
        {
            get { return IsBusinessValidation; }
        }

        public string CustomErrorDetails
        {
            get { return CustomExceptionDetails; }
        }

        public string ExceptionSource
        {
            get { return ExcepSource; }
        }

        #endregion

    }
}
