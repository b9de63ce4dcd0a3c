using System;
using System.Text;

namespace VallaNo.Text
{
	/// <summary>Text helpers.</summary>
	public static class TextUtility
	{
		/// <summary>
		/// Decrypts a protected setting. The scheme these values were made with is not part of this
		/// source tree, so this always throws; configure a plain connection string instead.
		/// </summary>
		public static string Decrypt(byte[] data)
		{
			throw new NotSupportedException("Encrypted settings are not supported by this build; use a plain ConnectionString.");
		}

		/// <summary>
		/// Puts a space between the words of a Pascal-case name: "IncrementalWithFulls" gives
		/// "Incremental With Fulls", "VTLOnly" gives "VTL Only", "Raid6" gives "Raid 6".
		/// </summary>
		public static string Spacify(this string text)
		{
			if (string.IsNullOrEmpty(text)) return text;
			var sb = new StringBuilder(text.Length + 8);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i], prev = i > 0 ? text[i - 1] : ' ';
				bool nextLower = i + 1 < text.Length && char.IsLower(text[i + 1]);
				if (i > 0 && prev != ' ' && ((char.IsUpper(c) && (!char.IsUpper(prev) || nextLower)) || (char.IsDigit(c) && char.IsLetter(prev))))
					sb.Append(' ');
				sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
