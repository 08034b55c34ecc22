/*
 * Turns text into UTF-8 Base64 and back without any key; Decode throws FormatException on text
 * that is not valid Base64.
 */
using System;
using System.Text;

namespace HotelBookingEngine
{
    public static class EncryptDecryptData
    {
        public static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Decode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
