using System;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Reads the values of attributes and parameters sent by the business tier.
	/// </summary>
	/// <remarks>
	/// Booleans are written as <see cref="System.Xml.XmlConvert"/> writes them: "true" or "false".
	/// "1" and "0" (the other forms of an XML boolean) are read too, and the case of the text is ignored.
	/// </remarks>
	public static class ENXmlConvert
	{
		/// <summary>
		/// Returns the boolean written in the text; empty or null text is false
		/// </summary>
		/// <param name="text">"true", "false", "1" or "0"</param>
		/// <exception cref="FormatException">The text is not the text of a boolean</exception>
		public static bool ToBoolean(string text)
		{
			return ToBoolean(text, false);
		}

		/// <summary>
		/// Returns the boolean written in the text, or defaultValue if the text is empty or null
		/// </summary>
		/// <param name="text">"true", "false", "1" or "0"</param>
		/// <param name="defaultValue">The value of missing text</param>
		/// <exception cref="FormatException">The text is not the text of a boolean</exception>
		public static bool ToBoolean(string text, bool defaultValue)
		{
			if (text == null)
				return defaultValue;
			string trimmed = text.Trim();
			if (trimmed.Length == 0)
				return defaultValue;
			if (trimmed == "1" || string.Equals(trimmed, "true", StringComparison.OrdinalIgnoreCase))
				return true;
			if (trimmed == "0" || string.Equals(trimmed, "false", StringComparison.OrdinalIgnoreCase))
				return false;
			throw new FormatException(string.Format("\"{0}\" is not the text of a boolean", text));
		}
	}
}
