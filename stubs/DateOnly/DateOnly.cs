// Stand-in for System.DateOnly (.NET 6+), which no served package brings to net48: a calendar date
// with the members 008_GarriNia calls (FromDateTime, Year, formatting with and without a format).
using System.Globalization;

namespace System;

public readonly struct DateOnly : IFormattable
{
    private readonly DateTime _date;

    private DateOnly(DateTime date) => _date = date.Date;

    public static DateOnly FromDateTime(DateTime dateTime) => new(dateTime);

    public int Year => _date.Year;

    /// <summary>The short date pattern of the current culture, like DateTime's "d".</summary>
    public override string ToString() => _date.ToString("d", CultureInfo.CurrentCulture);
    public string ToString(string format) => _date.ToString(format, CultureInfo.CurrentCulture);
    public string ToString(string format, IFormatProvider provider) => _date.ToString(format ?? "d", provider);
}
