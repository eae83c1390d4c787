// Replaces KMCCC's authentication, which the package registry does not serve: written from the
// launcher's calls.
using System;
using System.Security.Cryptography;
using System.Text;

namespace KMCCC.Authentication
{
    /// <summary>
    /// Gives a launch the player it plays as, or why there is none.
    /// </summary>
    public interface IAuthenticator
    {
        AuthenticationInfo Authenticate();
    }

    /// <summary>
    /// The player a launch plays as; Error is set instead when the login failed.
    /// </summary>
    public class AuthenticationInfo
    {
        public string DisplayName { get; set; }
        public Guid UUID { get; set; }
        public string AccessToken { get; set; }
        public string UserType { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Plays offline under the given name.
    /// </summary>
    public class OfflineAuthenticator : IAuthenticator
    {
        private readonly string name;

        public OfflineAuthenticator(string name)
        {
            this.name = name;
        }

        public AuthenticationInfo Authenticate()
        {
            // The UUID is derived from the name, so the same name always plays as the same player.
            using (MD5 md5 = MD5.Create())
            {
                return new AuthenticationInfo
                {
                    DisplayName = name,
                    UUID = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("OfflinePlayer:" + name))),
                    AccessToken = Guid.NewGuid().ToString("N"),
                    UserType = "legacy"
                };
            }
        }
    }
}
