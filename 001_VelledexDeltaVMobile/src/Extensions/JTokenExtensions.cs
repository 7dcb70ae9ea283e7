/*
 * JToken versions of the dictionary readers: a missing string becomes empty, and a default
 * timestamp is replaced by the current local time before any UTC conversion.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Velledex.DeltaVMobile.Extensions
{
    public static class JTokenExtensions
    {
        public static string GetStringValueByPropertyName(this JToken token, string propertyName)
        {
            return token.Value<string>(propertyName) ?? string.Empty;
        }

        public static DateTime GetTimeStampByPropertyName(this JToken token,string propertyName)
        {
            // A value equal to default(DateTime) is treated as absent and swapped for
            // DateTime.Now.
            DateTime valueCheck = token.Value<DateTime>(propertyName);
            return valueCheck != default(DateTime) ? valueCheck : DateTime.Now;
        }

        public static DateTime GetUtcTimeStampByPropertyName(this JToken token, string propertyName)
        {
            return token.GetTimeStampByPropertyName(propertyName).AsUtcDateTime();
        }
    }
}
