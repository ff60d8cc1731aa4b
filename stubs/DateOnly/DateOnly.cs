// Stand-in for System.DateOnly (.NET 6+), which no served package brings to net48: a calendar date
// with the members 008_GarriNia calls (FromDateTime, Year, formatting with and without a format).
using System.Globalization;

namespace System;

public readonly struct DateOnly : IComparable<DateOnly>, IEquatable<DateOnly>, IFormattable
{
    private readonly DateTime _date;

    private DateOnly(DateTime date) => _date = date.Date;

    public static DateOnly FromDateTime(DateTime dateTime) => new(dateTime);

    public int Year => _date.Year;
    public int Month => _date.Month;
    public int Day => _date.Day;

    public DateTime ToDateTime() => _date;

    public int CompareTo(DateOnly other) => _date.CompareTo(other._date);
    public bool Equals(DateOnly other) => _date == other._date;
    public override bool Equals(object obj) => obj is DateOnly other && Equals(other);
    public override int GetHashCode() => _date.GetHashCode();

    public static bool operator ==(DateOnly a, DateOnly b) => a.Equals(b);
    public static bool operator !=(DateOnly a, DateOnly b) => !a.Equals(b);
    public static bool operator <(DateOnly a, DateOnly b) => a._date < b._date;
    public static bool operator >(DateOnly a, DateOnly b) => a._date > b._date;
    public static bool operator <=(DateOnly a, DateOnly b) => a._date <= b._date;
    public static bool operator >=(DateOnly a, DateOnly b) => a._date >= b._date;

    /// <summary>The short date pattern of the current culture, like DateTime's "d".</summary>
    public override string ToString() => _date.ToString("d", CultureInfo.CurrentCulture);
    public string ToString(string format) => _date.ToString(format, CultureInfo.CurrentCulture);
    public string ToString(string format, IFormatProvider provider) => _date.ToString(format ?? "d", provider);
}
