// Stand-in for XML-RPC.NET (CookComputing.XmlRpc): the attributes, proxy interface, fault and struct types its callers use.
using System;
using System.Collections;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CYREVO.Tests")]

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// The address a proxy calls until its Url is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class XmlRpcUrlAttribute : Attribute
    {
        public XmlRpcUrlAttribute(string uri)
        {
            Uri = uri;
        }

        /// <summary>
        /// The endpoint address.
        /// </summary>
        public string Uri { get; private set; }
    }

    /// <summary>
    /// The XML-RPC method name a .NET method is called by.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class XmlRpcMethodAttribute : Attribute
    {
        public XmlRpcMethodAttribute(string method)
        {
            Method = method;
        }

        /// <summary>
        /// The name sent in methodName.
        /// </summary>
        public string Method { get; private set; }
    }

    /// <summary>
    /// Settings of a proxy made by XmlRpcProxyGen.
    /// </summary>
    public interface IXmlRpcProxy
    {
        /// <summary>
        /// The address the calls are posted to.
        /// </summary>
        string Url { get; set; }

        /// <summary>
        /// Integers are written as int rather than i4.
        /// </summary>
        bool UseIntTag { get; set; }
    }

    /// <summary>
    /// A fault response: thrown by a proxy that receives one, and turned into one by a listener.
    /// </summary>
    [Serializable]
    public class XmlRpcFaultException : Exception
    {
        public XmlRpcFaultException(int faultCode, string faultString)
            : base(faultString)
        {
            FaultCode = faultCode;
            FaultString = faultString;
        }

        /// <summary>
        /// The fault's code.
        /// </summary>
        public int FaultCode { get; private set; }

        /// <summary>
        /// The fault's text.
        /// </summary>
        public string FaultString { get; private set; }
    }

    /// <summary>
    /// An XML-RPC struct read where the declared type is object: member name to value.
    /// </summary>
    public class XmlRpcStruct : Hashtable
    {
    }

    /// <summary>
    /// How missing members are treated; this stand-in reads and writes the same for both.
    /// </summary>
    public enum MappingAction
    {
        Ignore,
        Error
    }
}
