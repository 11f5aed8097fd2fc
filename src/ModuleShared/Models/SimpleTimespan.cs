/*
 * Represents a duration as separate day, hour, minute and second counts, written to JSON as a
 * "d:hh:mm:ss" string by the converter below. FromTimespan splits a TimeSpan, and ToString and
 * TryParse convert to and from the text form. Equality is by value across all four fields.
 * ApproximateString gives a coarse readable description.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ModuleShared;

public class SimpleTimespan : IEquatable<SimpleTimespan>
{
    public int Days{ get; set; }
    public int Hours { get;set; }
    public int Minutes { get; set; }
    public int Seconds { get; set; }

    /// <summary>
    /// Milliseconds are dropped, so TimeSpans less than a second apart can give equal values.
    /// </summary>
    public static SimpleTimespan FromTimespan(TimeSpan t)
    {
        return new SimpleTimespan
        {
            Days = t.Days,
            Hours = t.Hours,
            Minutes = t.Minutes,
            Seconds = t.Seconds
        };
    }

    /// <summary>
    /// TimeSpan normalizes out-of-range parts, so 0 days and 25 hours become 1 day 1 hour.
    /// </summary>
    public TimeSpan ToTimespan() =>
        new(Days, Hours, Minutes, Seconds);

    public override bool Equals(object obj)
    {
        return Equals(obj as SimpleTimespan);
    }

    public bool Equals(SimpleTimespan other)
    {
        return other is not null &&
               Days == other.Days &&
               Hours == other.Hours &&
               Minutes == other.Minutes &&
               Seconds == other.Seconds;
    }

    public override int GetHashCode()
    {
        var hashCode = 2026814006;
        hashCode = hashCode * -1521134295 + Days.GetHashCode();
        hashCode = hashCode * -1521134295 + Hours.GetHashCode();
        hashCode = hashCode * -1521134295 + Minutes.GetHashCode();
        hashCode = hashCode * -1521134295 + Seconds.GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// Only the day count is unpadded: 1 day, 2 hours, 3 minutes, 4 seconds gives "1:02:03:04".
    /// </summary>
    public override string ToString() =>
        $"{Days}:{Hours.ToString().PadLeft(2, '0')}:{Minutes.ToString().PadLeft(2, '0')}:{Seconds.ToString().PadLeft(2, '0')}";

    /// <summary>
    /// The local hours and minutes hold totals that include the days, and seconds are ignored. Days
    /// 20 gives "2 weeks, 6 days", Days 3 and Hours 5 give "3 days, 5 hours", and Hours 5 with
    /// Minutes 10 gives "5 hours, 10 minutes". One hour and 30 minutes falls through to "90
    /// minutes".
    /// </summary>
    public string ApproximateString()
    {
        var weeks = Days / 7;
        var days = Days % 7;
        var hours = Days * 24 + Hours;
        var minutes = hours * 60 + Minutes;
        if (Days > 13)
        {
            return $"{weeks} week{(weeks > 1 ? "s" : "" )}, {days} days";
        }
        if (Days >= 2)
        {
            return $"{Days} days, {Hours} hour{(Hours > 1 ? "s" : "" )}";
        }
        if (hours >= 2)
        {
            return $"{hours} hours, {Minutes} minute{(Minutes > 1 ? "s" : "" )}";
        }
        return $"{minutes} minute{(minutes > 1 ? "s" : "" )}";
    }

    public static bool operator==(SimpleTimespan left, SimpleTimespan right)
    {
        // The default comparer treats two nulls as equal and a single null as unequal, then uses
        // the IEquatable Equals, which avoids calling this operator recursively.
        return EqualityComparer<SimpleTimespan>.Default.Equals(left, right);
    }

    public static bool operator!=(SimpleTimespan left, SimpleTimespan right)
    {
        return !(left == right);
    }

    public static bool TryParse(string s, out SimpleTimespan result)
    {
        result = null;
        // A null string throws here instead of returning false.
        var split = s.Split(':');
        if (split.Length != 4)
        {
            return false;
        }
        // There are no range checks, so "0:99:00:00" parses with Hours 99.
        if (int.TryParse(split[0], out var days) && int.TryParse(split[1], out var hours) && int.TryParse(split[2], out var minutes) && int.TryParse(split[3], out var seconds))
        {
            result = new SimpleTimespan
            {
                Days = days,
                Hours = hours,
                Minutes = minutes,
                Seconds = seconds
            };
            return true;
        }
        return false;
    }

    public static SimpleTimespan Parse(string s)
    {
        if (!TryParse(s, out var result))
        {
            throw new FormatException("The input string does not have the correct format.");
        }
        return result;
    }
}

public class SimpleTimespanJsonConverter : JsonConverter<SimpleTimespan>
{
    /// <summary>
    /// Only a string token is accepted; a JSON null or number throws instead of yielding null.
    /// </summary>
    public override SimpleTimespan ReadJson(JsonReader reader, Type objectType,
        SimpleTimespan existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // Read the value
        var value = reader.Value as string;
        if (value == null)
        {
            throw new JsonSerializationException("Expected string value.");
        }

        if (SimpleTimespan.TryParse(value, out var result))
        {
            return result;
        }

        throw new JsonSerializationException($"Unable to parse '{value}' as SimpleTimespan.");
    }

    public override void WriteJson(JsonWriter writer, SimpleTimespan value, JsonSerializer serializer)
    {
        // Write the value
        string result = value.ToString();
        writer.WriteValue(result);
    }
}
