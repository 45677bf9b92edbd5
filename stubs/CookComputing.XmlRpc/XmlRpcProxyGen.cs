// Stand-in for XML-RPC.NET (CookComputing.XmlRpc): a client proxy that posts each call as a methodCall over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// Makes XML-RPC client proxies.
    /// </summary>
    public static class XmlRpcProxyGen
    {
        /// <summary>
        /// A proxy for the interface T: its XmlRpcMethod methods are posted to the proxy's Url,
        /// which starts as the interface's XmlRpcUrl.
        /// </summary>
        public static T Create<T>()
        {
            return (T)new XmlRpcClientProxy(typeof(T)).GetTransparentProxy();
        }
    }

    internal class XmlRpcClientProxy : RealProxy
    {
        private string _url;
        private bool _useIntTag;

        internal XmlRpcClientProxy(Type type)
            : base(type)
        {
            XmlRpcUrlAttribute url = (XmlRpcUrlAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRpcUrlAttribute));
            _url = url == null ? null : url.Uri;
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            MethodInfo method = (MethodInfo)call.MethodBase;
            try
            {
                object result = null;
                // Only Url and UseIntTag are proxy settings here; the real IXmlRpcProxy also
                // offers others, such as Timeout and Credentials.
                switch (method.Name)
                {
                    case "get_Url":
                        result = _url;
                        break;
                    case "set_Url":
                        _url = (string)call.Args[0];
                        break;
                    case "get_UseIntTag":
                        result = _useIntTag;
                        break;
                    case "set_UseIntTag":
                        _useIntTag = (bool)call.Args[0];
                        break;
                    default:
                        result = Call(method, call.Args);
                        break;
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }

        /// <summary>
        /// Posts the call and converts the response's value to the method's return type.
        /// </summary>
        private object Call(MethodInfo method, object[] args)
        {
            XmlRpcMethodAttribute name = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(XmlRpcMethodAttribute));
            XmlRpcSerializer serializer = new XmlRpcSerializer();
            serializer.UseIntTag = _useIntTag;
            byte[] body = serializer.WriteMessage(name.Method, args, null);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                string methodName;
                List<XmlNode> values = XmlRpcSerializer.ReadMessage(stream, out methodName);
                return method.ReturnType == typeof(void) ? null : XmlRpcSerializer.ReadValue(values[0], method.ReturnType);
            }
        }
    }
}
