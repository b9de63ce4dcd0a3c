using System.Xml.Serialization;

namespace VallaNo.Configuration
{
	/// <summary>
	/// The plain and encrypted SMTP passwords are separate attributes; here the encrypted one is a
	/// string, while DatabaseSettings keeps its encrypted value as a byte array.
	/// </summary>
	public class EmailSettings
	{
		#region Constructors
		/// <summary>
		/// XmlSerializer runs this constructor first, so these defaults hold only for attributes
		/// the XML leaves out.
		/// </summary>
		public EmailSettings()
		{
			AdminFrom = AdminTo = "admin@mail.example";
			this.Transport = MailTransports.Smtp;
			// 25 is the standard SMTP port.
			this.SmtpPort = 25;
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Gets or sets the name of the SMTP server.
		/// </summary>
		/// <value>The name of the SMTP server.</value>
		[XmlAttribute]
		public string SmtpServer { get; set; }
		/// <summary>
		/// Gets or sets the SMTP port.
		/// </summary>
		/// <value>The SMTP port.</value>
		[XmlAttribute]
		public int SmtpPort { get; set; }
		/// <summary>
		/// Gets or sets the administrator from (e-mail) address.
		/// </summary>
		/// <value>The administrator's from address.</value>
		[XmlAttribute]
		public string AdminFrom { get; set; }
		/// <summary>
		/// Gets or sets the administrator to (e-mail) address
		/// </summary>
		/// <value>The administrator's to address.</value>
		[XmlAttribute]
		public string AdminTo { get; set; }
		/// <summary>
		/// Gets or sets the subject used for feedback e-mails
		/// </summary>
		/// <value>Thesubject for feedback e-mails.</value>
		[XmlAttribute]
		public string FeedbackSubject { get; set; }
		/// <summary>
		/// Gets or sets the name of the SMTP user.
		/// </summary>
		/// <value>The name of the SMTP user.</value>
		[XmlAttribute]
		public string SmtpUserName { get; set; }
		/// <summary>
		/// Gets or sets the SMTP password.
		/// </summary>
		/// <value>The SMTP password.</value>
		[XmlAttribute]
		public string SmtpPassword { get; set; }
		/// <summary>
		/// Gets or sets the encrypted SMTP password.
		/// </summary>
		/// <value>The encrypted SMTP password.</value>
		[XmlAttribute]
		public string EncryptedSmtpPassword { get; set; }
		/// <summary>
		/// Gets or sets the transport.
		/// </summary>
		/// <value>The transport.</value>
		[XmlAttribute]
		public MailTransports Transport { get; set; }
		#endregion
	}
}
