using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Utilities.IO;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.Xml
{
	/// <summary>
	/// Helpers for reading XML elements and for XML and JSON serialization.
	/// </summary>
	public static class XmlExtensions
	{
		/// <summary>
		/// Gets the Decimal element.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="name">The name.</param>
		/// <param name="ns">The xml namespace.</param>
		/// <param name="format"></param>
		/// <returns></returns>
		public static decimal? GetDecimal(this XContainer element, string name, XNamespace ns = null, IFormatProvider format = null)
        {
            // A missing element gives null; an element that exists but cannot be parsed throws
            // with the element name.
            var value = element.GetElementValue(name, ns);
            if (value == null)
                return null;
            try
            {
                // Defaults to the invariant culture, so "1.5" reads as 1.5 whatever the machine's
                // culture is.
                return value.ToDecimal(format ?? CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to get Decimal from "+name, e);
            }
        }

		public static string GetElementValue(this XContainer element, string name, XNamespace ns = null)
		{
            if (element == null)
				return null;
			// Without a namespace only elements in no namespace are found.
			var el = ns != null ? element.Element(ns + name) : element.Element(name);
			return el != null ? el.Value : null;
		}

		public static string GetAttributeValue(this XElement element, string name)
		{
			if (element == null)
				return null;
			var attr = element.Attribute(name);
			// A missing attribute gives an empty string, while a null element gives null.
			return attr != null ? attr.Value : string.Empty;
		}

		public static void Add(this IList<XElement> elements, XName name, params object[] content)
		{
			elements.Add(new XElement(name, content));
		}

		/// <summary>
		/// Serialize <see cref="xml"/> to a JSON as the root node
		/// </summary>
		/// <param name="xml">The XML to be serialized.</param>
		/// <returns>The JSON as a string</returns>
		/// <exception cref="System.ArgumentNullException">xml</exception>
		public static string SerializeXmlAsJson([NotNull] this XmlDocument xml)
		{
			if (xml == null) throw new ArgumentNullException(nameof(xml));
			// The document node becomes the JSON root, and false keeps all values as strings in
			// the JSON.
			return JsonConvert.SerializeXmlNode(xml, Newtonsoft.Json.Formatting.Indented, false);
		}
        
        /// <summary>
        /// Deserializes an XML string to a C# POCO.
        /// </summary>
        /// <returns>The .NET POCO representation of the XML</returns>
        [return: NotNull]
        public static T DeserializeXml<T>([NotNull] this string xmlString) where T : class
        {
            if (xmlString == null) throw new ArgumentNullException("xmlString cannot be null");
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var stream = new StringReader(xmlString))
                {
                    return (T) serializer.Deserialize(textReader: stream);
                }
            }
            catch (Exception e)
            {
                // Only the first 1000 characters of the input are included, so large payloads keep
                // the message short.
                throw new XmlException(
                    "Failed to deserialize XML as " + typeof(T).GetUnversionedQualifiedName() + ". " +
                        Environment.NewLine
                        + "Reason: " + e.Message +
                        Environment.NewLine + "RAW XML (first 1000 chars):" + Environment.NewLine +
                        xmlString?.MaxLength(1000),
                    e);
            }
        }

        /// <summary>
        /// Deserializes an XML stream to a C# POCO.
        /// </summary>
        /// <returns>The .NET POCO representation of the XML</returns>
        public static T DeserializeXml<T>(this Stream stream) where T : class 
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (!stream.CanRead) throw new Exception("Can't read from stream.");
            var serializer = new XmlSerializer(typeof (T));
            // A root of a different type gives null instead of an exception.
            return serializer.Deserialize(stream) as T;
        }

        /// <summary>
        /// Serializes a .NET POCO to XML as a string
        /// </summary>
        /// <typeparam name="TXml">POCO that represents the XML element to be serialized</typeparam>
        /// <returns>The XML as a string</returns>
        public static string SerializeXml<TXml>([NotNull] this TXml data,
          bool standaloneXml = false,
          Encoding encoding = null,
          bool clearDefaultNamespaces = false,
          XmlSerializerNamespaces xmlSerializerNamespaces = null)
            where TXml : XmlEntryBase
        {
            using var mem = new MemoryStream();
            encoding ??= Encoding.UTF8;
            // The returned handle disposes the writer and with it the memory stream, so the bytes
            // are copied out first.
            var resource = SerializeXml(mem, data, standaloneXml, encoding, clearDefaultNamespaces, xmlSerializerNamespaces);
            mem.Position = 0;
            var bytes = mem.ToArray();
            var preamble = encoding.GetPreamble();
            var offset = preamble.Length > 0 && bytes.Take(preamble.Length).SequenceEqual(preamble) ? preamble.Length : 0;
            var xml = encoding.GetString(bytes, offset, bytes.Length - offset);
            resource.Dispose();
            return xml;
        }

        /// <summary>
        /// Serializes a .NET POCO to XML and writes it to the <see cref="stream"/>
        /// </summary>
        /// <typeparam name="T">POCO that represents the XML element to be serialized</typeparam>
        /// <returns>Disposable resource, which takes care of disposing on the <see cref="StreamWriter"/> that wraps the <see cref="stream"/></returns>
        public static IDisposable SerializeXml<T>(
            [NotNull] this Stream stream,
            [NotNull] T data,
            bool standaloneXml = false,
            Encoding overrideEncoding = null,
            bool clearDefaultNamespaces = false, 
            XmlSerializerNamespaces xmlSerializerNamespaces = null)
            where T : class
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (!stream.CanWrite) throw new Exception("Can't write to the provided stream");
            // Both options choose the namespaces, so setting both is rejected instead of silently
            // ignoring one.
            if (xmlSerializerNamespaces != null && clearDefaultNamespaces)
                throw new Exception($"Incompatible options. {nameof(xmlSerializerNamespaces)} cannot be set when {nameof(clearDefaultNamespaces)} is true.");
            // Not disposed here, because disposing the writer would also close the caller's
            // stream; the caller disposes it through the returned handle.
            var sw = new StreamWriter(stream, overrideEncoding ?? Encoding.UTF8);
            using (var xw = XmlWriter.Create(sw, new XmlWriterSettings {Indent = true}))
            {
                xw.WriteStartDocument(standaloneXml);

                // Empty ns to be able to remove default ns
                var emptyNamespaces = new XmlSerializerNamespaces();
                // Mapping an empty prefix to an empty namespace stops the default xsi and xsd
                // declarations from being written.
                emptyNamespaces.Add(string.Empty, string.Empty);

                var type = data.GetType();
                if (!type.IsSerializable)
                    throw new SerializationException(type.GetUnversionedQualifiedName() + " is not serializable.");
                if (!type.IsClass)
                    throw new SerializationException(type.GetUnversionedQualifiedName() + " is not a class.");
                var serializer = new XmlSerializer(type);

                if (clearDefaultNamespaces)
                    serializer.Serialize(xw, data, emptyNamespaces);
                else if(xmlSerializerNamespaces != null)
                    serializer.Serialize(xw, data, xmlSerializerNamespaces);
                else
                    serializer.Serialize(xw, data);

                // Flushes the buffered text so the stream holds the complete document before the
                // handle is returned.
                sw.Flush();
                return new Disposable(() => sw.Dispose());
            }
        }
	}
}
