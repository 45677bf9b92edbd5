// Stand-in for XML-RPC.NET (CookComputing.XmlRpc): answers a methodCall from an HttpListener with the methods of the derived object.
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Xml;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// Base of an XML-RPC service: derived classes carry XmlRpcMethod methods, directly or through
    /// an interface they implement.
    /// </summary>
    public abstract class XmlRpcListenerService
    {
        /// <summary>
        /// Reads the methodCall, calls the method carrying its name with the params converted to
        /// the parameter types and writes the methodResponse; any exception is answered with a
        /// fault, an XmlRpcFaultException with its own code and text.
        /// </summary>
        public void ProcessRequest(HttpListenerContext requestContext)
        {
            XmlRpcSerializer serializer = new XmlRpcSerializer();
            byte[] body;
            try
            {
                string methodName;
                List<XmlNode> values = XmlRpcSerializer.ReadMessage(requestContext.Request.InputStream, out methodName);
                MethodInfo method = FindMethod(methodName);
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = XmlRpcSerializer.ReadValue(values[i], parameters[i].ParameterType);
                }
                body = serializer.WriteMessage(null, new object[] { method.Invoke(this, args) }, null);
            }
            catch (Exception ex)
            {
                Exception cause = ex is TargetInvocationException ? ex.InnerException : ex;
                XmlRpcFaultException fault = cause as XmlRpcFaultException ?? new XmlRpcFaultException(0, cause.Message);
                body = serializer.WriteMessage(null, null, fault);
            }
            requestContext.Response.ContentType = "text/xml";
            requestContext.Response.ContentLength64 = body.Length;
            requestContext.Response.OutputStream.Write(body, 0, body.Length);
            requestContext.Response.Close();
        }

        private MethodInfo FindMethod(string name)
        {
            foreach (MethodInfo method in GetType().GetMethods())
            {
                if (Carries(method, name))
                {
                    return method;
                }
            }
            foreach (Type face in GetType().GetInterfaces())
            {
                InterfaceMapping map = GetType().GetInterfaceMap(face);
                for (int i = 0; i < map.InterfaceMethods.Length; i++)
                {
                    if (Carries(map.InterfaceMethods[i], name))
                    {
                        return map.TargetMethods[i];
                    }
                }
            }
            throw new XmlRpcFaultException(0, "Unsupported method " + name);
        }

        private static bool Carries(MethodInfo method, string name)
        {
            XmlRpcMethodAttribute attribute = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(XmlRpcMethodAttribute));
            return attribute != null && attribute.Method == name;
        }
    }
}
