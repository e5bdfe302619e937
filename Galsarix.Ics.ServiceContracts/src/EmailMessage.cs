using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	/// <summary>
	/// Email message data used when sending an email from a client.
	/// </summary>
	[DataContract]
	public class EmailMessage
	{
		/// <summary>
		/// From address. If missing, the default address will be used (the one configured in SMTP Settings).
		/// </summary>
		[DataMember]
		public string? From { get; set; }

		/// <summary>
		/// Override the reply to address.
		/// </summary>
		[DataMember]
		public string? ReplyTo { get; set; }

		/// <summary>
		/// List of to addresses.
		/// </summary>
		[DataMember]
		public string[]? To { get; set; }

		/// <summary>
		/// List of carbon copy addresses.
		/// </summary>
		[DataMember]
		public string[]? Cc { get; set; }

		/// <summary>
		/// List of blind carbon copy addresses.
		/// </summary>
		[DataMember]
		public string[]? Bcc { get; set; }

		/// <summary>
		/// Email subject.
		/// </summary>
		[DataMember]
		public string? Subject { get; set; }

		/// <summary>
		/// HTML body e.g. &lt;html&gt;&lt;body&gt;Hello!&lt;/body&gt;.
		/// </summary>
		[DataMember]
		public string? HtmlBody { get; set; }

		/// <summary>
		/// Plain text email body.
		/// </summary>
		[DataMember]
		public string? PlainTextBody { get; set; }

		/// <summary>
		/// Email attachments as base64 encoded string.
		/// </summary>
		[DataMember]
		public Attachment[]? Attachments { get; set; }

		/// <summary>
		/// Hostname of smtp server, if missing the value from SMTP Settings will be used.
		/// </summary>
		[DataMember]
		public string? SmtpHost { get; set; }

		/// <summary>
		/// SMTP port, if missing the value from SMTP Settings will be used.
		/// </summary>
		[DataMember]
		public int? SmtpPort { get; set; }

		/// <summary>
		/// SMTP username, if missing the value from SMTP Settings will be used.
		/// </summary>
		[DataMember]
		public string? SmtpUsername { get; set; }

		/// <summary>
		/// SMTP password, if missing the value from SMTP Settings will be used.
		/// </summary>
		[DataMember]
		public string? SmtpPassword { get; set; }

		/// <summary>
		/// SMTP ssl enable flag, if missing the value from SMTP Settings will be used.
		/// </summary>
		[DataMember]
		public bool? SmtpEnableSsl { get; set; }

		/// <summary>
		/// Header used to identify this message's delivery status.
		/// </summary>
		[DataMember]
		public string? DeliveryStatusIdentification { get; set; }
	}
}
