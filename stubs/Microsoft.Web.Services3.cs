// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which no package registry serves: the client
// protocol, policy and token types that Archiver hands to the WormRaid proxy. The WS-Security
// layer is not rebuilt: policy, MTOM and credentials are taken, and the SOAP goes over plain HTTP.
using System;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using Microsoft.Web.Services3.Addressing;
using Microsoft.Web.Services3.Design;

namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        public bool RequireMtom { get; set; }

        public void SetPolicy(Policy policy)
        {
        }

        public void SetClientCredential<TSecurityToken>(TSecurityToken token)
        {
        }

        /// <summary>
        /// The endpoint the calls go to, taken from Url.
        /// </summary>
        public EndpointReference Destination
        {
            get { return new EndpointReference(new Uri(Url)); }
        }
    }
}

namespace Microsoft.Web.Services3.Addressing
{
    public class EndpointReference
    {
        public EndpointReference(Uri address)
        {
            Address = new Address(address);
        }

        public Address Address { get; private set; }
    }

    public class Address
    {
        public Address(Uri value)
        {
            Value = value;
        }

        public Uri Value { get; private set; }
    }
}

namespace Microsoft.Web.Services3.Design
{
    public class Policy
    {
        public Policy(PolicyAssertion[] assertions)
        {
            Assertions = new List<PolicyAssertion>(assertions);
        }

        public List<PolicyAssertion> Assertions { get; private set; }
    }

    public abstract class PolicyAssertion
    {
    }

    public class UsernameOverTransportAssertion : PolicyAssertion
    {
    }

    public class RequireActionHeaderAssertion : PolicyAssertion
    {
    }
}

namespace Microsoft.Web.Services3.Security.Tokens
{
    public enum PasswordOption
    {
        SendNone,
        SendHashed,
        SendPlainText
    }

    public class UsernameToken
    {
        public UsernameToken(string username, string password, PasswordOption passwordOption)
        {
        }
    }
}
