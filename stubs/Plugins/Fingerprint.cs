// Stand-in for Plugin.Fingerprint: a phone without a sensor, unless a test's own call sets the
// properties of CrossFingerprint.Current.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
        }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static FingerprintImplementation Current { get; } = new FingerprintImplementation();
    }

    public class FingerprintImplementation
    {
        public bool Available { get; set; }
        public bool Authenticates { get; set; }

        /// <summary>
        /// Reads only the settable Available and ignores the argument, where the plugin checks the
        /// device's sensor.
        /// </summary>
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(Available);

        /// <summary>
        /// Answers at once from Authenticates, without the system prompt the plugin shows.
        /// </summary>
        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config, CancellationToken cancellationToken = default) =>
            Task.FromResult(new FingerprintAuthenticationResult { Authenticated = Authenticates });
    }
}
