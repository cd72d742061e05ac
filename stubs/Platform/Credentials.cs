// Stand-in for the platform's credentials manager (CredentialsManager.Framework), which can't be had.
// This machine has no certificate store: no thumbprint is found, no credentials are made, and the
// channel is plain text.
using Grpc.Core;

namespace CredentialsManager.Framework.Registry
{
    public class RegistryReader
    {
        public string GetThumbprint()
        {
            return null;
        }
    }
}

namespace CredentialsManager.Framework.Credentials
{
    public class CredentialManagerRouter
    {
        public CredentialManagerRouter(string certificateDirectory, string thumbprint)
        {
        }

        public ChannelCredentials GetChannelCredentials()
        {
            return null;
        }
    }
}
