// Stands in for KMCCC's account login. That login needs Mojang's account server, a sign-in service
// that is not rebuilt here, so this stand-in always refuses.
using System;

namespace KMCCC.Authentication
{
    public class YggdrasilLogin : IAuthenticator
    {
        public YggdrasilLogin(string email, string password, bool twitchEnabled, Guid? clientToken)
        {
        }

        public AuthenticationInfo Authenticate()
        {
            return new AuthenticationInfo { Error = "No account server is available." };
        }
    }
}
