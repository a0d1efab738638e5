/*
 * Converts raw database values into CLR types, with the nullable getters treating null, DBNull and
 * empty text as missing. It also turns CLR values back into Access SQL literal text for statements
 * built as strings.
 */
using System;

namespace Lib.DB;

public static class DbTools
{
    /// <summary>
    /// Has no null handling: null throws on ToString, and DBNull becomes "", which Convert.ToInt32
    /// rejects.
    /// </summary>
    public static int GetInt(object val)
    {
        return Convert.ToInt32(val.ToString());
    }

    public static int? GetIntNullable(object val)
    {
        if ((val == null) || (val == DBNull.Value) || (val.ToString() == ""))
        {
            return null;
        }

        return Convert.ToInt32(val.ToString());
    }

    /// <summary>
    /// Converts through the value's text, so parsing follows the current culture just as ToString
    /// did.
    /// </summary>
    public static decimal? GetDecimalNullable(object val)
    {
        if ((val == null) || (val == DBNull.Value) || (val.ToString() == ""))
        {
            return null;
        }

        return Convert.ToDecimal(val.ToString());
    }

    /// <summary>
    /// Only DBNull maps to 0.0; a null reference throws from ToString.
    /// </summary>
    public static double GetDouble(object val)
    {
        if (val != DBNull.Value)
        {
            return Convert.ToDouble(val.ToString());
        }

        return 0.0;
    }

    public static double? GetDoubleNullable(object val)
    {
        if ((val == null) || (val == DBNull.Value) || (val.ToString() == ""))
        {
            return null;
        }

        return Convert.ToDouble(val.ToString());
    }

    /// <summary>
    /// Empty text also comes back as null, so callers never receive "".
    /// </summary>
    public static string GetString(object val)
    {
        if ((val == null) || (val == DBNull.Value) || (val.ToString() == ""))
        {
            return null;
        }

        return val.ToString();
    }

    public static DateTime GetDateTime(object val)
    {
        return (DateTime)val;
    }

    public static DateTime? GetDateTimeNullable(object val)
    {
        if ((val == null) || (val == DBNull.Value) || (val.ToString() == ""))
        {
            return null;
        }

        return (DateTime)val;
    }

    /// <summary>
    /// Anything other than null, empty, "0" or "false" in any case counts as true, so "-1" and "1"
    /// are true. DBNull prints as "" and is therefore false.
    /// </summary>
    public static bool GetBoolean(object val)
    {
        if ((val == null) || (val.ToString() == "") || (val.ToString() == "0") || (val.ToString().ToUpper() == "FALSE"))
        {
            return false;
        }

        return true;
    }


    public static string Nz(object value, string defaultValue)
    {
        if (value == DBNull.Value)
        {
            return defaultValue;
        }

        return (string)value;
    }

    /// <summary>
    /// Only DBNull takes the default; a null reference reaches Convert.ToInt32 and yields 0.
    /// </summary>
    public static int Nz(object value, int defaultValue)
    {
        if (value == DBNull.Value)
        {
            return defaultValue;
        }

        return Convert.ToInt32(value);
    }

    public static DateTime Nz(object value, DateTime defaultValue)
    {
        if (value == DBNull.Value)
        {
            return defaultValue;
        }

        return (DateTime)value;
    }

    public static string ToDbString(DateTime val)
    {
        return "cdate('" + val.ToString("yyyy-MM-dd HH:mm:ss") + "')";
    }

    public static string ToDbString(DateTime? val)
    {
        if (val != null)
        {
            return ToDbString(val.Value);
        }

        return "null";
    }

    public static string ToDbString(int? val)
    {
        if (val != null)
        {
            return val.ToString();
        }

        return "null";
    }

    /// <summary>
    /// Formatted with the current culture and quoted, e.g. 1.5 under a German culture gives '1,5'.
    /// </summary>
    public static string ToDbString(double? val)
    {
        if (val != null)
        {
            return "'" + $"{val}" + "'";
        }

        return "null";
    }

    /// <summary>
    /// Empty text becomes the null literal, while a null string yields ''. Single quotes are
    /// doubled, so it's becomes 'it''s'.
    /// </summary>
    public static string ToDbString(string val)
    {
        if (val == "")
        {
            return "null";
        }

        return $"'{val?.Replace("'", "''")}'";
    }

    /// <summary>
    /// Access represents true as -1, so true gives -1 and false gives 0.
    /// </summary>
    public static string ToDbString(bool val)
    {
        if (val)
        {
            return "-1";
        }

        return "0";
    }
}
