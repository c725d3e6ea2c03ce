using System;
using System.Globalization;
using System.Xml;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// A date and time as the clock showed it where it was recorded, with the time-zone bias of that place.
	/// </summary>
	/// <remarks>
	/// The bias is in minutes, as Windows gives it: coordinated universal time is the local
	/// time plus the bias (300 on the US east coast in winter, -60 in central Europe).
	/// In the XML the date is written in the sortable form ("yyyy-MM-ddTHH:mm:ss") of the
	/// local time, and the bias as an integer in its own attribute (actionDate and actionTimeZoneBias).
	/// </remarks>
	[Serializable()]
	public class BiasedDate
	{
		private DateTime mLocalDate;
		private short mBias;

		/// <summary>
		/// Creates a date from the local time and the bias of the place where it was recorded
		/// </summary>
		/// <param name="localDate">The local date and time</param>
		/// <param name="bias">The time-zone bias, in minutes</param>
		public BiasedDate(DateTime localDate, short bias)
		{
			mLocalDate = localDate;
			mBias = bias;
		}

		/// <summary>
		/// Creates a date from the text of a date attribute and the bias of the place where it was recorded
		/// </summary>
		/// <param name="localDate">The local date and time, in the sortable form ("yyyy-MM-ddTHH:mm:ss")</param>
		/// <param name="bias">The time-zone bias, in minutes</param>
		/// <exception cref="FormatException">The text is not the text of a date</exception>
		public BiasedDate(string localDate, short bias)
			: this(ParseLocalDate(localDate), bias)
		{
		}

		private static DateTime ParseLocalDate(string text)
		{
			if (text == null)
				throw new ArgumentNullException("localDate");
			try
			{
				return XmlConvert.ToDateTime(text.Trim(), XmlDateTimeSerializationMode.Unspecified);
			}
			catch (FormatException)
			{
				throw new FormatException(string.Format("\"{0}\" is not the text of a date", text));
			}
		}

		/// <summary>
		/// Gets the time-zone bias of this computer now, in minutes
		/// </summary>
		public static short CurrentTimeZoneBias
		{
			get { return (short)-TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes; }
		}

		/// <summary>
		/// Gets the date and time as the clock showed it where it was recorded
		/// </summary>
		public DateTime LocalDate
		{
			get { return mLocalDate; }
		}

		/// <summary>
		/// Gets the time-zone bias of the place where the date was recorded, in minutes
		/// </summary>
		public short Bias
		{
			get { return mBias; }
		}

		/// <summary>
		/// Returns the offset from universal time that the bias stands for, as in "GMT-05:00"
		/// </summary>
		public string BiasString()
		{
			int offset = -mBias;
			return string.Format(CultureInfo.InvariantCulture, "GMT{0}{1:00}:{2:00}", offset < 0 ? "-" : "+", Math.Abs(offset) / 60, Math.Abs(offset) % 60);
		}

		/// <summary>
		/// Returns the long date, the long time and the offset from universal time
		/// </summary>
		public override string ToString()
		{
			return mLocalDate.ToString("D") + " " + mLocalDate.ToString("T") + " " + BiasString();
		}
	}
}
