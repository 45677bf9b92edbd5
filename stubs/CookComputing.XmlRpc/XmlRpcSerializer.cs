// Stand-in for XML-RPC.NET (CookComputing.XmlRpc): the one value writer and reader that proxies and listeners share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// Writes .NET values as XML-RPC values and reads them back into declared types.
    /// </summary>
    public class XmlRpcSerializer
    {
        /// <summary>
        /// Integers are written as int rather than i4.
        /// </summary>
        public bool UseIntTag { get; set; }

        /// <summary>
        /// Writes one value element for o; the mapping action changes nothing here.
        /// </summary>
        public void Serialize(XmlTextWriter xtw, object o, MappingAction action)
        {
            WriteValue(xtw, o);
        }

        /// <summary>
        /// A methodCall when methodName is given, else a methodResponse; a fault takes the place of the params.
        /// </summary>
        internal byte[] WriteMessage(string methodName, object[] parameters, XmlRpcFaultException fault)
        {
            MemoryStream ms = new MemoryStream();
            XmlTextWriter xtw = new XmlTextWriter(ms, new UTF8Encoding(false));
            xtw.WriteStartDocument();
            xtw.WriteStartElement(methodName == null ? "methodResponse" : "methodCall");
            if (methodName != null)
            {
                xtw.WriteElementString("methodName", methodName);
            }
            if (fault != null)
            {
                XmlRpcStruct faultStruct = new XmlRpcStruct();
                faultStruct["faultCode"] = fault.FaultCode;
                faultStruct["faultString"] = fault.FaultString;
                xtw.WriteStartElement("fault");
                WriteValue(xtw, faultStruct);
                xtw.WriteEndElement();
            }
            else
            {
                xtw.WriteStartElement("params");
                foreach (object parameter in parameters)
                {
                    xtw.WriteStartElement("param");
                    WriteValue(xtw, parameter);
                    xtw.WriteEndElement();
                }
                xtw.WriteEndElement();
            }
            xtw.WriteEndDocument();
            xtw.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// Null writes an empty string; a dictionary or any other object writes a struct, the
        /// latter from its public fields, leaving out null fields that are not strings.
        /// </summary>
        private void WriteValue(XmlWriter xtw, object o)
        {
            xtw.WriteStartElement("value");
            if (o == null || o is string)
            {
                xtw.WriteElementString("string", (string)o ?? "");
            }
            else if (o is int)
            {
                xtw.WriteElementString(UseIntTag ? "int" : "i4", o.ToString());
            }
            else if (o is long)
            {
                xtw.WriteElementString("i8", o.ToString());
            }
            else if (o is bool)
            {
                xtw.WriteElementString("boolean", (bool)o ? "1" : "0");
            }
            else if (o is double)
            {
                xtw.WriteElementString("double", ((double)o).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (o is Array)
            {
                xtw.WriteStartElement("array");
                xtw.WriteStartElement("data");
                foreach (object item in (Array)o)
                {
                    WriteValue(xtw, item);
                }
                xtw.WriteEndElement();
                xtw.WriteEndElement();
            }
            else
            {
                IEnumerable<DictionaryEntry> members = o is IDictionary
                    ? ((IDictionary)o).Cast<DictionaryEntry>()
                    : o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                        .Where(f => f.GetValue(o) != null || f.FieldType == typeof(string))
                        .Select(f => new DictionaryEntry(f.Name, f.GetValue(o)));
                xtw.WriteStartElement("struct");
                foreach (DictionaryEntry member in members)
                {
                    xtw.WriteStartElement("member");
                    xtw.WriteElementString("name", member.Key.ToString());
                    WriteValue(xtw, member.Value);
                    xtw.WriteEndElement();
                }
                xtw.WriteEndElement();
            }
            xtw.WriteEndElement();
        }

        /// <summary>
        /// Reads a methodCall or methodResponse: gives the param values and the method name (null
        /// in a response); a fault response throws XmlRpcFaultException.
        /// </summary>
        internal static List<XmlNode> ReadMessage(Stream stream, out string methodName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            XmlNode name = doc.DocumentElement.SelectSingleNode("methodName");
            methodName = name == null ? null : name.InnerText.Trim();
            XmlNode fault = doc.DocumentElement.SelectSingleNode("fault/value");
            if (fault != null)
            {
                XmlRpcStruct faultStruct = (XmlRpcStruct)ReadValue(fault, typeof(object));
                throw new XmlRpcFaultException((int)faultStruct["faultCode"], (string)faultStruct["faultString"]);
            }
            return doc.DocumentElement.SelectNodes("params/param/value").Cast<XmlNode>().ToList();
        }

        /// <summary>
        /// Reads one value element into type; a value without a type element is a string, and a
        /// scalar is converted to a declared type other than object.
        /// </summary>
        internal static object ReadValue(XmlNode value, Type type)
        {
            XmlNode typed = value.SelectSingleNode("*");
            string text = (typed ?? value).InnerText;
            object result;
            switch (typed == null ? "string" : typed.Name)
            {
                case "array":
                    return ReadArray(typed.SelectNodes("data/value"), type);
                case "struct":
                    return ReadStruct(typed.SelectNodes("member"), type);
                case "int":
                case "i4":
                    result = int.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case "i8":
                    result = long.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case "boolean":
                    result = text.Trim() == "1";
                    break;
                case "double":
                    result = double.Parse(text, CultureInfo.InvariantCulture);
                    break;
                default:
                    result = text;
                    break;
            }
            return type == typeof(object) ? result : Convert.ChangeType(result, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Into a typed array each item is converted; otherwise the items come as object[], or as
        /// string[] when every item is a string.
        /// </summary>
        private static Array ReadArray(XmlNodeList items, Type type)
        {
            Type itemType = type.IsArray ? type.GetElementType() : typeof(object);
            object[] values = items.Cast<XmlNode>().Select(item => ReadValue(item, itemType)).ToArray();
            if (itemType == typeof(object) && values.All(v => v is string))
            {
                itemType = typeof(string);
            }
            Array array = Array.CreateInstance(itemType, values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                array.SetValue(values[i], i);
            }
            return array;
        }

        /// <summary>
        /// Into object an XmlRpcStruct; into a struct or class type the public fields named as the
        /// members, other members skipped.
        /// </summary>
        private static object ReadStruct(XmlNodeList members, Type type)
        {
            bool asStruct = type == typeof(object) || type == typeof(XmlRpcStruct);
            object result = asStruct ? new XmlRpcStruct() : Activator.CreateInstance(type);
            foreach (XmlNode member in members)
            {
                string name = member.SelectSingleNode("name").InnerText;
                XmlNode value = member.SelectSingleNode("value");
                FieldInfo field = type.GetField(name);
                if (asStruct)
                {
                    ((XmlRpcStruct)result)[name] = ReadValue(value, typeof(object));
                }
                else if (field != null)
                {
                    field.SetValue(result, ReadValue(value, field.FieldType));
                }
            }
            return result;
        }
    }
}
