using System;
using System.Globalization;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// The identity of an object in the central database: an integer that the business tier
	/// assigns, written in the XML as its decimal text (key="123").
	/// </summary>
	/// <remarks>
	/// An object that has not been saved yet has no key (a null <see cref="Key"/>).
	/// Keys are compared by value, so two instances made from the same text are equal
	/// and may be used as the key of a dictionary or a sorted list.
	/// </remarks>
	[Serializable()]
	public sealed class Key : IComparable, IComparable<Key>, IEquatable<Key>
	{
		private readonly int mValue;

		/// <summary>
		/// Creates a key with the specified value
		/// </summary>
		/// <param name="value">The value of the key</param>
		public Key(int value)
		{
			mValue = value;
		}

		/// <summary>
		/// Creates a key from the text of a key attribute or node
		/// </summary>
		/// <param name="text">The decimal text of the key</param>
		/// <exception cref="FormatException">The text is not the text of a key</exception>
		public Key(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");
			if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out mValue))
				throw new FormatException(string.Format("\"{0}\" is not the text of a key", text));
		}

		/// <summary>
		/// Gets the value of the key
		/// </summary>
		public int Value
		{
			get { return mValue; }
		}

		/// <summary>
		/// Returns the text of the key, as it is written in the XML
		/// </summary>
		public override string ToString()
		{
			return mValue.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns true if the object is a key with the same value
		/// </summary>
		public override bool Equals(object obj)
		{
			return Equals(obj as Key);
		}

		/// <summary>
		/// Returns true if the other key has the same value
		/// </summary>
		public bool Equals(Key other)
		{
			return (object)other != null && other.mValue == mValue;
		}

		public override int GetHashCode()
		{
			return mValue.GetHashCode();
		}

		/// <summary>
		/// Compares the values of two keys; a null key comes first
		/// </summary>
		public int CompareTo(Key other)
		{
			if ((object)other == null)
				return 1;
			return mValue.CompareTo(other.mValue);
		}

		int IComparable.CompareTo(object obj)
		{
			if (obj != null && !(obj is Key))
				throw new ArgumentException("the object is not a key", "obj");
			return CompareTo((Key)obj);
		}

		/// <summary>
		/// Returns true if both keys are null or have the same value
		/// </summary>
		public static bool operator ==(Key left, Key right)
		{
			if ((object)left == null)
				return (object)right == null;
			return left.Equals(right);
		}

		/// <summary>
		/// Returns true if only one of the keys is null or their values differ
		/// </summary>
		public static bool operator !=(Key left, Key right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Returns true if the value of the left key is less than that of the right key; a null key comes first
		/// </summary>
		public static bool operator <(Key left, Key right)
		{
			return Compare(left, right) < 0;
		}

		/// <summary>
		/// Returns true if the value of the left key is greater than that of the right key; a null key comes first
		/// </summary>
		public static bool operator >(Key left, Key right)
		{
			return Compare(left, right) > 0;
		}

		/// <summary>
		/// Returns true if the value of the left key is less than or equal to that of the right key; a null key comes first
		/// </summary>
		public static bool operator <=(Key left, Key right)
		{
			return Compare(left, right) <= 0;
		}

		/// <summary>
		/// Returns true if the value of the left key is greater than or equal to that of the right key; a null key comes first
		/// </summary>
		public static bool operator >=(Key left, Key right)
		{
			return Compare(left, right) >= 0;
		}

		private static int Compare(Key left, Key right)
		{
			if ((object)left == null)
				return (object)right == null ? 0 : -1;
			return left.CompareTo(right);
		}
	}
}
