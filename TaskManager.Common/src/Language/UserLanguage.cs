/*
 * Wraps a language code as a value object. TryParse accepts any culture name that .NET recognizes
 * and keeps only its two-letter ISO language. Equality, hashing and ordering all compare that
 * string ordinally.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace TaskManager.Common.Language;

public class UserLanguage: IEquatable<UserLanguage>, IComparable<UserLanguage>
{
	public static readonly string DefaultLanguage = "en";

	/// <summary>
	/// Each access builds a new instance.
	/// </summary>
	public static UserLanguage Default => new(DefaultLanguage);

	public string Value { get; }

	public static bool TryParse(string value, out UserLanguage userLanguage)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			userLanguage = null;

			return false;
		}

		try
		{
			// For example, "de-AT" becomes "de". An unknown name throws CultureNotFoundException,
			// which the catch below turns into false.
			userLanguage = new UserLanguage(CultureInfo.GetCultureInfo(value).TwoLetterISOLanguageName);

			return true;
		}
		catch
		{
			userLanguage = null;
			return false;
		}
	}

	[JsonConstructor]
	protected UserLanguage(string value)
	{
		Value = value;
	}

	public bool Equals(UserLanguage other)
	{
		return Value == other?.Value;
	}

	public override int GetHashCode()
	{
		return Value?.GetHashCode() ?? 0;
	}

	public int CompareTo(UserLanguage other)
	{
		return string.Compare(Value, other?.Value, StringComparison.Ordinal);
	}

	public static implicit operator string(UserLanguage language)
	{
		return language.Value;
	}

	public override string ToString()
	{
		return Value;
	}
}
