/*
 * Builds a SciChart license contract as an XML string from fixed constants, with a count of 2 and
 * a non-trial flag. It also reports whether a given date is within one day of the support expiry,
 * or past it.
 */
using System;

namespace Velledex.DeltaVMobile.Resources
{
    public class SciChartLicenseInfo
    {
        private const string ORDER_ID = "ORDER-ID-PLACEHOLDER";
        public const string SUPPORT_EXPIRES = "01/04/2021 00:00:00";
        private const string PRODUCT_CODE = "SC-IOS-ANDROID-2D-ENTERPRISE-SRC";
        private const string KEY_CODE = "LICENSE-KEY-PLACEHOLDER";

        public static string GetSciChartLicense() {
            return $"<LicenseContract><Customer>Sample Customer Ltd</Customer>" +
                   $"<OrderId>{ORDER_ID}</OrderId><LicenseCount>2</LicenseCount><IsTrialLicense>false</IsTrialLicense>"+
                   $"<SupportExpires>{SUPPORT_EXPIRES}</SupportExpires>" +
                   $"<ProductCode>{PRODUCT_CODE}</ProductCode><KeyCode>{KEY_CODE}</KeyCode></LicenseContract>";
        }

        public static bool IsSciChartLicenseExpired(DateTime expiredDate) {
            // The constant is parsed using the current culture. Returns true when the expiry minus
            // the given date is under one day: 12 hours before expiry gives 0.5 and returns true,
            // while two days before gives 2 and returns false.
            return (Convert.ToDateTime(SUPPORT_EXPIRES) - expiredDate).TotalDays < 1;
        }
    }
}
