/*
 * Defines the kinds of login failure as Headspring enumeration instances, each with a number, a
 * display name and a message shown to the user. The InvalidSSL message is chosen by runtime
 * platform when the type initializes. FromDisplayName maps a name back to an instance by substring
 * matching over GetAll, which lists five of the eleven instances.
 */
using System;
using System.Linq;
using Headspring;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class LoginFailure : Enumeration<LoginFailure, int>
    {
        public static readonly LoginFailure InvalidCredentials = new LoginFailure(1, "InvalidCredentials",
            "Unable to login to the server with the provided username and password.");
        public static readonly LoginFailure InvalidServerUrl = new LoginFailure(2, "InvalidServerUrl",
            "The server url you entered is invalid.");
        public static readonly LoginFailure ServerCommunicationError = new LoginFailure(3, "ServerCommunicationError",
            "Can't connect to this address. Please contact your administrator.");
        public static readonly LoginFailure NoMobileLicenses = new LoginFailure(4, "NoMobileLicenses",
            "You do not have any mobile licenses.");
        public static readonly LoginFailure NotMobileUser = new LoginFailure(5, "NotMobileUser",
            "You are not authorized for mobile use.");
        public static readonly LoginFailure UnknownError = new LoginFailure(6, "UnknownError",
            "An unknown error occured while trying to log you in. Please contact support if the problem persists.");
        public static readonly LoginFailure SystemLicenseInvalid = new LoginFailure(7, "SystemLicenseInvalid",
            "Unable to validate connection the license server.");
        public static readonly LoginFailure LicenseExpired = new LoginFailure(8, "LicenseExpired",
            "Your DeltaV Mobile License has expired.");
        public static readonly LoginFailure AccountLocked = new LoginFailure(9, "AccountLocked",
            "Sorry. Your account has been locked out. We detected suspicious login attempts. Please contact your system administrator.");
        public static readonly LoginFailure MaxRegistrationRequests = new LoginFailure(10, "MaxRegistrationRequests",
            "You have reached the maximum number of pending device registration requests. Please contact your system administrator.");
        /// <summary>
        /// Built by a method so the platform check runs during static initialization. Android gets
        /// the shorter install message.
        /// </summary>
        public static readonly LoginFailure InvalidSSL = GetInvalidSSLMessageBaseOnOS();
        private static LoginFailure GetInvalidSSLMessageBaseOnOS()
        {
            var message = Device.RuntimePlatform == "Android" ?
                 "You must install a security certificate to connect to this server." :
                 "You must manually download and install a security certificate to connect to this server.";
            return new LoginFailure(11, "InvalidSSL", message);
        }

        /// <summary>
        /// Private; callers read it through GetUserErrorMessage.
        /// </summary>
        private string UserMessage { get; set; }

        public LoginFailure(int value, string displayName, string userMessage) : base(value, displayName)
        {
            UserMessage = userMessage;
        }

        public String GetUserErrorMessage()
        {
            return UserMessage;
        }

        /// <summary>
        /// Matches when either name contains the other, and the first hit in GetAll order wins. For
        /// example, "Error" matches ServerCommunicationError before UnknownError, and
        /// "InvalidSSLError" matches InvalidSSL. With no match the result is null, and a null
        /// argument throws.
        /// </summary>
        public static LoginFailure FromDisplayName(string displayName)
        {
            return GetAll().FirstOrDefault(x => x.DisplayName.Contains(displayName) || displayName.Contains(x.DisplayName));
        }

        /// <summary>
        /// FromDisplayName searches only these five, so it never returns the other six instances.
        /// </summary>
        public static LoginFailure[] GetAll()
        {
            return new[]
            {
                InvalidCredentials,
                InvalidServerUrl,
                ServerCommunicationError,
                UnknownError,
                InvalidSSL,
            };
        }
    }
}
