using System;
using System.Globalization;
using System.Text;

namespace VallaNo.Text
{
	/// <summary>
	/// Builds comma separated text one element at a time. Elements holding a comma, quote or line
	/// break are quoted, with quotes doubled; null is an empty element.
	/// </summary>
	public class CsvBuilder
	{
		private readonly StringBuilder text = new StringBuilder();
		private bool lineStarted;

		public void AppendElement(object value)
		{
			if (lineStarted) text.Append(',');
			lineStarted = true;
			string s = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
			if (s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
				s = "\"" + s.Replace("\"", "\"\"") + "\"";
			text.Append(s);
		}

		public void EndLine()
		{
			text.Append("\r\n");
			lineStarted = false;
		}

		public override string ToString()
		{
			return text.ToString();
		}
	}
}
