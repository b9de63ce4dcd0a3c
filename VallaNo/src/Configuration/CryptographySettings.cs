/*
 * XML-serializable holders for asymmetric, symmetric and hash algorithm options, grouped under
 * CryptographySettings; each leaf value maps to an XML attribute.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace VallaNo.Configuration
{
	public class CryptographySettings
	{
		public AsymmetricParameters Asymmetric;
		public SymmetricParameters Symmetric;
		public HashParameters Hash;
	}

	public class AsymmetricParameters
	{
		[XmlAttribute]
		public string Algorithm;
		[XmlAttribute]
		public string Key;
	}

	public class SymmetricParameters
	{
		[XmlAttribute]
		public string Algorithm;
		/// <summary>
		/// As an XML attribute, XmlSerializer reads this byte array from base64 text.
		/// </summary>
		[XmlAttribute]
		public byte[] Key;
		[XmlAttribute]
		public byte[] IV;
		[XmlAttribute]
		public CipherMode CipherMode;
		[XmlAttribute]
		public PaddingMode PaddingMode;

	}

	public class HashParameters
	{
		[XmlAttribute]
		public string Algorithm;
	}
}
