using System;
using System.Globalization;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Turns text that may be missing (an absent attribute, an unset parameter) into a value:
	/// empty or null text gives the empty value of the type.
	/// </summary>
	public static class NonNull
	{
		/// <summary>
		/// Returns the text, or an empty string if it is null
		/// </summary>
		/// <param name="text">The text</param>
		public static string NonNullString(string text)
		{
			return text == null ? string.Empty : text;
		}

		/// <summary>
		/// Returns the number written in the text, or 0 if the text is null or empty
		/// </summary>
		/// <param name="text">The decimal text of an integer</param>
		/// <exception cref="FormatException">The text is not the text of an integer</exception>
		public static int NonNullNumber(string text)
		{
			if (text == null || text.Trim().Length == 0)
				return 0;
			return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns the boolean written in the text, or false if the text is null or empty
		/// </summary>
		/// <param name="text">The text of a boolean, in the form <see cref="ENXmlConvert.ToBoolean(string)"/> reads</param>
		/// <exception cref="FormatException">The text is not the text of a boolean</exception>
		public static bool NonNullBoolean(string text)
		{
			return ENXmlConvert.ToBoolean(text, false);
		}
	}
}
