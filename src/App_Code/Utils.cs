/*
 * Reads the connection string from configuration and turns database values into text and numbers,
 * with null and DBNull counting as empty text or zero.
 */
using System;
using System.Configuration;

/// <summary>Small conversions the page uses on database and ViewState values.</summary>
public static class Utils
{
    public static string ConnectionString
    {
        get { return ConfigurationManager.ConnectionStrings["ELMEBEXConnectionString"].ConnectionString; }
    }

    public static string N2E(object value)
    {
        if (value == null || value == DBNull.Value)
        {
            return string.Empty;
        }
        return Convert.ToString(value);
    }

    public static int N2Z(object value)
    {
        string text = N2E(value).Trim();
        // Going through double lets "2.6" give 3, since Convert.ToInt32 rounds to the nearest
        // integer, ties to even; text that is not a number throws.
        return text == string.Empty ? 0 : Convert.ToInt32(Convert.ToDouble(text));
    }

    public static double N2D(object value)
    {
        string text = N2E(value).Trim();
        return text == string.Empty ? 0 : Convert.ToDouble(text);
    }
}
