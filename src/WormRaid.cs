using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Microsoft.Web.Services3;

namespace iMiniArchiver
{
    /// <summary>
    /// Client proxy of the WormRaid WORM storage service (SOAP, document/literal). Archiver puts
    /// the configured host in front of the path of Url.
    /// </summary>
    [WebServiceBinding(Name = "WormRaidSoap", Namespace = WormRaid.NAMESPACE)]
    public class WormRaid : WebServicesClientProtocol
    {
        /// <summary>
        /// SOAP actions and request and response namespaces are built from this; they must match
        /// the service's namespace exactly.
        /// </summary>
        private const string NAMESPACE = "http://valdevan.example/WormRaid/";

        public WormRaid()
        {
            this.Url = "http://localhost/WormRaid/WormRaid.asmx";
        }

        [SoapDocumentMethod(NAMESPACE + "CreateCsc", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string CreateCsc(string secret, string retention, string prop, byte[][] inc, byte[][] met, string[] sel, int stub)
        {
            // With wrapped document/literal, Invoke returns the result first in its array, so [0]
            // is the new CSC id.
            return (string)this.Invoke("CreateCsc", new object[] { secret, retention, prop, inc, met, sel, stub })[0];
        }

        [SoapDocumentMethod(NAMESPACE + "ReadCsc", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public byte[][] ReadCsc(string cscId, string secret, string[] sel, int[] fsz, int stub)
        {
            return (byte[][])this.Invoke("ReadCsc", new object[] { cscId, secret, sel, fsz, stub })[0];
        }

        [SoapDocumentMethod(NAMESPACE + "ReadHashCsc", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] ReadHashCsc(string cscId, string secret, string[] algorithms, string[] sel, int[] fsz, int stub)
        {
            return (string[])this.Invoke("ReadHashCsc", new object[] { cscId, secret, algorithms, sel, fsz, stub })[0];
        }

        [SoapDocumentMethod(NAMESPACE + "DeleteCsc", RequestNamespace = NAMESPACE, ResponseNamespace = NAMESPACE, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteCsc(string cscId, string secret)
        {
            // No result is returned; a SOAP fault from the service comes out of Invoke as
            // SoapException.
            this.Invoke("DeleteCsc", new object[] { cscId, secret });
        }
    }
}
