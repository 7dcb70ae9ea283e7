/*
 * Keeps saved logins and per-server send keys in secure storage through LoginInfoStorage. The
 * password from the last save is held only in memory. Each change goes through
 * LoginInfoStorageHelper, which reads current data via the storage's GetSerializedDictionary and
 * returns the new serialized value for AddOrUpdate to write.
 */
using System.Collections.Generic;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.Models;
using Splat;

namespace Velledex.DeltaVMobile.D.Droid
{
    public class CredentialStorage
    {
        public LoginInfoStorage _loginInfoStorage { get; set; }
        public LoginInfoStorageHelper _loginInfoStorageHelper { get; set; }
        /// <summary>
        /// Only AddOrUpdate with credentials sets this, and it is never written to storage, so it
        /// stays null on a new instance until a login is saved.
        /// </summary>
        private string _password;

        public CredentialStorage()
        {
            _loginInfoStorage = new LoginInfoStorage();
            _loginInfoStorageHelper = new LoginInfoStorageHelper(_loginInfoStorage.GetSerializedDictionary);
        }

        public void AddOrUpdate(LoginCredentials loginCredentials)
        {
            string value = _loginInfoStorageHelper.AddOrUpdate(loginCredentials);
            AddOrUpdate(value, _loginInfoStorage);
            _password = loginCredentials.Password;
        }

        public void AddOrUpdateSendKey(string server, string sendKey)
        {
            string value = _loginInfoStorageHelper.AddOrUpdateSendKey(server, sendKey);
            AddOrUpdate(value, _loginInfoStorage);
        }

        public void AddOrUpdate(string value, AndroidSecureStorage storage)
        {
            // A blank result from Add counts as a failed write, and Update is then tried once. In
            // the base class Update writes again through Add, and its result is not checked.
            string addValue = storage.Add(value);
            if (string.IsNullOrWhiteSpace(addValue))
            {
                storage.Update(value);
            }
        }

        public LoginCredentials GetCredentials()
        {
            LoginCredentials creds = _loginInfoStorageHelper.GetLoginCredentials();
            creds.Password = _password;
            return creds;
        }

        public Dictionary<string, LoginCredentials> GetLoginInformation()
        {
            return _loginInfoStorageHelper.GetLoginInformation();
        }

        public string GetSendKey(string server)
        {
            return _loginInfoStorageHelper.GetSendKey(server);
        }

        public LoginCredentials GetCredential(string server)
        {
            return _loginInfoStorageHelper.GetLoginCredentials(server);
        }
    }
}
