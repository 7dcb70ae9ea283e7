/*
 * Declares device-level services: identifiers and their type, stored login credentials and
 * per-server send keys, app, device and OS version strings, and sending feedback to a URI.
 */
using System;
using System.Collections.Generic;
using Velledex.DeltaVMobile.Models;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public interface IDevice
    {
        string GetId();
        string GetIdType();

        void SaveCredentials(LoginCredentials loginCreds);
        void SaveSendKey(string server, string sendKey);
        LoginCredentials GetCredentials();
        LoginCredentials GetCredentials(string server);
        Dictionary<string, LoginCredentials> GetLoginInformation();
        string GetSendKey(string server);
        string GetAppVersion();
        string GetDeviceType();
        string GetOsVersion();
        /// <summary>
        /// errorCallback is optional and defaults to null.
        /// </summary>
        Task SendFeedBack(Uri uri, Func<Task> errorCallback = null);
    }
}
