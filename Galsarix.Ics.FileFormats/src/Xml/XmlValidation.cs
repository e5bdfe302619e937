using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Galsarix.Ics.FileFormats.Xml
{
	/// <summary>
	/// Validation of an XML file against an XML schema.
	/// </summary>
	public static class XmlValidation
	{
		/// <summary>
		/// Asserts the valid.
		/// </summary>
		/// <param name="xml">The XML.</param>
		/// <param name="xsd">The XSD.</param>
		public static void AssertValid(string xml, string xsd)
		{
			var schemas = new XmlSchemaSet();
			var schemaRdr = new StringReader(xsd);
			var reader = XmlReader.Create(schemaRdr);
			// The empty target namespace means the schema's own targetNamespace is used.
			schemas.Add("", reader);
			AssertValid(xml, schemas);
			reader.Dispose();
			schemaRdr.Dispose();
		}

		/// <summary>
		/// Asserts the valid.
		/// </summary>
		/// <param name="xml">The XML.</param>
		/// <param name="schemaSet">The schema set.</param>
		/// <exception cref="System.Exception">
		/// </exception>
		public static void AssertValid(string xml, XmlSchemaSet schemaSet)
		{
			var settings = new XmlReaderSettings
			{
				ValidationType = ValidationType.Schema,
				ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings | XmlSchemaValidationFlags.ProcessIdentityConstraints
			};
			settings.Schemas.Add(schemaSet);
			var stringReader = new StringReader(xml);
			using (var validatingReader = XmlReader.Create(stringReader, settings))
			{
				// Schema validation runs while loading, so invalid documents already fail here
				// because the reader has no handler for the errors.
				var xdocument = XDocument.Load(validatingReader);
				// The handler receives these validation events and throws on errors.
				xdocument.Validate(schemaSet, XmlValidationEventHandler);
			}
		}

		//XmlValidationEventHandler receives the validation events raised while validating the document
		private static void XmlValidationEventHandler(object sender, ValidationEventArgs e)
		{
			// Both severities are received; errors stop validation.
			switch( e.Severity )
			{
				case XmlSeverityType.Warning:
					break;
				case XmlSeverityType.Error:
					throw new Exception(e.Message, e.Exception);
			}
		}
	}
}
