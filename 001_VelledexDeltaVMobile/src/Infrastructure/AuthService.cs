/*
 * Logs a user in against the server's connect/token endpoint with an OAuth password grant. When
 * Config marks the server as an Azure relay, it first sets up the relay send key and hybrid
 * connection names. LoginRequestHandler either reuses credentials stored on the device or gets a
 * new send key through a client-credentials token and ApiDataService, then points Config at the
 * relay URL before ApiLoginRequest runs. A send-key rejection causes one retry that forces a fresh
 * key. Login state is just Config.AuthToken: a successful grant sets it, IsUserLoggedIn tests it
 * and LogOut clears it.
 */
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Models;
using static Velledex.DeltaVMobile.Models.AzureRelayModel;
using Velledex.DeltaVMobile.Utilities;
using IdentityModel.Client;
using Newtonsoft.Json.Linq;
using Splat;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure
{
    [DefaultRegistration]
    public class AuthService : IAuthService, IEnableLogger
    {
        /// <summary>
        /// The password grant and the client-credentials grant both send this same client id,
        /// client secret and scope.
        /// </summary>
        private const string ClientId = "MobileApp";
        private const string TheSecretestSecret = "<client-secret>";
        private const string Scope = "Api";
        /// <summary>
        /// Error code read from error.code in a token response body; together with HTTP 401 it
        /// marks a rejected relay send key.
        /// </summary>
        private const string InvalidSendKeyError = "TokenMissingOrInvalid";
        private readonly IErrorDescriptionInterpreter _errorInterpreter;
        /// <summary>
        /// AuthService writes AuthToken, the relay credentials and the relay base URL into this
        /// Config during login.
        /// </summary>
        private Config _config { get; }

        private IDevice _device;

        public AuthService()
        {
            _device = Locator.Current.GetService<IDevice>();
            _config = Locator.Current.GetService<Config>();
            _errorInterpreter = Locator.Current.GetService<IErrorDescriptionInterpreter>();
        }

        public async Task<AuthRequestResponse> Request(string username, string password)
        {
            var authRequestModel = new AuthRequestModel
            {
                Username = username,
                Password = password,
                PhoneIdentifier = _device.GetId(),
                PhoneIdentifierType = _device.GetIdType()
            };

            var response = await LoginRequestHandler(authRequestModel);

            // Only one retry is made: the second result is final, even if it is
            // InvalidAzureSendKey again.
            if (_config.IsARelayUrl && response == AuthRequestResponse.InvalidAzureSendKey)
            {
                response = await LoginRequestHandler(authRequestModel, true);
            }

            // The two device-registration outcomes still mean the password grant succeeded, so
            // credentials are saved for them as well; for a non-relay server the relay fields are
            // saved empty.
            if (response == AuthRequestResponse.Success || response == AuthRequestResponse.DeviceNotRegisteredToUserError || response == AuthRequestResponse.DevicePendingRegistrationError)
            {
                //Credentials need to be saved for possible future authentication with refresh token
                _device.SaveCredentials(
                    new LoginCredentials
                    {
                        Username = username,
                        Password = password,
                        Server = _config.GetBaseUrl(),
                        AzureSendKey = _config.IsARelayUrl ? _config.RelayCredentials.Key : string.Empty,
                        HCName = _config.IsARelayUrl ? _config.RelayCredentials.HcName : string.Empty,
                        HCNamespace = _config.IsARelayUrl ? _config.RelayCredentials.HcNamespace : string.Empty
                    });
            }
            return response;
        }

        private async Task<AuthRequestResponse> LoginRequestHandler(AuthRequestModel authRequestModel, bool acquireSendKey = false)
        {
            if (!_config.IsARelayUrl)
            {
                return await ApiLoginRequest(authRequestModel);
            }

            // A new key is requested when none is stored for the current base URL, or when Request
            // forces it after a send-key rejection.
            if (!IsSendKeyStored() || acquireSendKey)
            {
                var relayInfo = await RequestRelayInfo(authRequestModel);

                if (relayInfo == null)
                {
                    // A null result covers both a failed client token and a failed key request,
                    // and both are reported as ServerNotReachable.
                    return AuthRequestResponse.ServerNotReachable;
                }
                else
                {
                    _config.SetRelaySendKey(relayInfo.SendKey.PrimaryKey);
                    _config.RelayCredentials.HcName = relayInfo.HcName;
                    _config.RelayCredentials.HcNamespace = relayInfo.HcNamespace;
                }
            }
            else
            {
                // Restores the key and hybrid connection names saved by an earlier successful
                // Request for this base URL.
                var credentials = _device.GetCredentials(_config.GetBaseUrl());
                _config.SetRelaySendKey(credentials.AzureSendKey);
                _config.RelayCredentials.HcName = credentials.HCName;
                _config.RelayCredentials.HcNamespace = credentials.HCNamespace;
            }

            // The namespace concatenation must be filled in before GetRelayUrl receives
            // RelayCredentials, and the relay base URL is set before ApiLoginRequest builds its
            // token address.
            _config.RelayCredentials.HcNamespaceConcat = RelayHelper.GetHCNamespaceConcat(_config.RelayCredentials.HcNamespace);
            _config.SetApiBaseUrlHC(RelayHelper.GetRelayUrl(_config.RelayCredentials));
            return await ApiLoginRequest(authRequestModel);
        }

        private async Task<AuthRequestResponse> ApiLoginRequest(AuthRequestModel authRequestModel)
        {
            try
            {
                var httpClient = Locator.Current.GetService<IHttpClientService>().GetPreconfiguredHttpClient();
                // The path is resolved relative to BaseAddress, so a base path without a trailing
                // slash has its last segment replaced by connect/token.
                var address = new Uri(httpClient.BaseAddress, "connect/token").ToString();

                var request = new PasswordTokenRequest
                {
                    Address = address,
                    ClientId = ClientId,
                    ClientSecret = TheSecretestSecret,
                    Scope = Scope,
                    UserName = authRequestModel.Username,
                    Password = authRequestModel.Password
                };
                // The phone identifier and its type travel as extra form fields beside the
                // standard password-grant parameters.
                request.Parameters.Add("PhoneIdentifier", authRequestModel.PhoneIdentifier);
                request.Parameters.Add("PhoneIdentifierType", authRequestModel.PhoneIdentifierType);

                var response = await httpClient.RequestPasswordTokenAsync(request);

                if (response.IsError)
                {
                    // SSL failures are checked first, then a send-key rejection; any other error
                    // text goes to the interpreter to pick the response.
                    if (IsInvalidSSLError(response.Error)) return AuthRequestResponse.InvalidSSL;
                    if (IsInvalidSendKeyError(response)) return AuthRequestResponse.InvalidAzureSendKey;
                    return _errorInterpreter.InterpretErrorDescription(response.ErrorDescription);
                }
                else
                {
                    // The token is stored before the registration status is checked, so the
                    // unregistered and pending outcomes still count as logged in for
                    // IsUserLoggedIn.
                    _config.AuthToken = response.AccessToken;

                    // A missing property gives null and is treated as Success; the integer maps
                    // onto the private enum, so 0 means unregistered, 2 means pending, and 1 or
                    // any other value falls through to Success.
                    var deviceRegistrationStatus = response.Json.GetValue("DeviceRegistrationStatus")?.ToObject<DeviceRegistrationStatus>();

                    if (deviceRegistrationStatus is null)
                    {
                        return AuthRequestResponse.Success;
                    }

                    if (deviceRegistrationStatus == DeviceRegistrationStatus.DeviceUnregistered)
                    {
                        return AuthRequestResponse.DeviceNotRegisteredToUserError;
                    }

                    if (deviceRegistrationStatus == DeviceRegistrationStatus.DevicePendingRegistration)
                    {
                        return AuthRequestResponse.DevicePendingRegistrationError;
                    }

                    return AuthRequestResponse.Success;
                }
            }
            catch (Exception ex)
            {
                // Exceptions in the grant become UnknownError instead of propagating to Request.
                ExceptionExtensions.Report<AuthService>(ex, "ApiLoginRequest", $"catching exception in {nameof(AuthService)}/{nameof(AuthService.ApiLoginRequest)}");
                return AuthRequestResponse.UnknownError;
            }
        }

        /// <summary>
        /// Gets a client-credentials token, stores it as AuthToken while it asks the server for
        /// relay connection data, then clears it; it returns null on any failure.
        /// </summary>
        private async Task<HybridConnection> RequestRelayInfo(AuthRequestModel authRequestModel)
        {
            var accessToken = await GetAccessToken();

            if (String.IsNullOrEmpty(accessToken))
            {
                return null;
            }

            _config.AuthToken = accessToken;

            var apiDataService = new ApiDataService();

            // These fields, together with the relay key and names already in RelayCredentials,
            // form the body that GetAzureRelayData posts to api/RelayAccess/requestkey.
            _config.RelayCredentials.UserName = authRequestModel.Username;
            _config.RelayCredentials.Password = authRequestModel.Password;
            _config.RelayCredentials.PhoneIdentifier = authRequestModel.PhoneIdentifier;
            _config.RelayCredentials.PhoneIdentifierType = authRequestModel.PhoneIdentifierType;

            var azureData = await apiDataService.GetAzureRelayData(_config.RelayCredentials);
            // The client token was only for the relay key request; the user's own login sets
            // AuthToken again, so a failed login leaves no one logged in.
            _config.AuthToken = null;

            // Null is returned when either the whole response or its HybridConnection is missing,
            // and LoginRequestHandler treats both as unreachable.
            if (azureData == null || azureData.HybridConnection == null)
            {
                return null;
            }
            else
            {
                return azureData.HybridConnection;
            }
        }

        /// <summary>
        /// Client-credentials grant sent to connect/token under the send-key client's base address;
        /// any error gives null.
        /// </summary>
        private async Task<string> GetAccessToken()
        {
            var httpClient = Locator.Current.GetService<IHttpClientService>().GetAzureSendKeyHttpClient();
            var address = new Uri(httpClient.BaseAddress, "connect/token").ToString();

            var request = new ClientCredentialsTokenRequest
            {
                Address = address,
                ClientId = ClientId,
                ClientSecret = TheSecretestSecret,
                Scope = Scope
            };

            var response = await httpClient.RequestClientCredentialsTokenAsync(request);

            return response.IsError ? null : response.AccessToken;
        }

        /// <summary>
        /// The stored key is looked up by the current base URL, so each server keeps its own key,
        /// and a null or empty value counts as none.
        /// </summary>
        private bool IsSendKeyStored()
        {
            return !string.IsNullOrEmpty(_device.GetSendKey(_config.GetBaseUrl()));
        }

        /// <summary>
        /// Checks if the http call response was an error from an invalid sendkey
        /// </summary>
        /// <param name="response">http call response</param>
        /// <returns>
        /// true if the response was a 401 response
        /// and the error was TokenMissingOrInvalid from the azure relay.
        /// false for all other cases.
        /// </returns>
        private bool IsInvalidSendKeyError(TokenResponse response)
        {
            try
            {
                if (!response.Json.ContainsKey("error"))
                {
                    return false;
                }

                // If error is a plain string rather than an object, indexing it by "code" throws,
                // and the catch below returns false.
                if (response.Json["error"]["code"] == null)
                {
                    return false;
                }

                var code = response.Json["error"]["code"].ToString();
                var statusCode = response.HttpStatusCode;

                // Both conditions must hold: the code with any status other than 401, or a 401
                // with another code, gives false.
                return code == InvalidSendKeyError && statusCode == HttpStatusCode.Unauthorized;
            }
            catch (Exception ex)
            {
                ExceptionExtensions.Report<AuthService>(ex, "IsInvalidSendKeyError", $"catching exception in {nameof(AuthService)}/{nameof(AuthService.ApiLoginRequest)}, parsing discovery document error");
                return false;
            }
        }

        /// <summary>
        /// Matches the error text as case-sensitive substrings, and any one of the three phrases
        /// maps the failure to InvalidSSL.
        /// </summary>
        private bool IsInvalidSSLError(string tokenResponseError)
        {
            return tokenResponseError.Contains("Trust anchor for certification path not found")
                ||
                tokenResponseError.Contains("The certificate for this server is invalid")
                ||
                tokenResponseError.Contains("An SSL error has occurred");
        }

        public Task<bool> RequestDeviceRegistration(DeviceRegistrationModel deviceRegistrationModel)
        {
            var httpClientService = Locator.Current.GetService<IHttpClientService>();
            return httpClientService.PostApiCall("api/Device/RequestDeviceRegistration", deviceRegistrationModel);
        }

        /// <summary>
        /// Checks only that a token is present, so the state lasts until LogOut or a relay key
        /// request clears it.
        /// </summary>
        public bool IsUserLoggedIn()
        {
            return _config.AuthToken != null;
        }

        /// <summary>
        /// The token is cleared on the thread pool, and the returned task completes once it is
        /// null.
        /// </summary>
        public Task LogOut()
        {
            return Task.Run(() => _config.AuthToken = null);
        }

        /// <summary>
        /// Values follow the integers the server sends in DeviceRegistrationStatus;
        /// DeviceRegistered is not tested directly and leads to Success.
        /// </summary>
        private enum DeviceRegistrationStatus : int
        {
            DeviceUnregistered = 0,
            DeviceRegistered = 1,
            DevicePendingRegistration = 2,
        }
    }
}
