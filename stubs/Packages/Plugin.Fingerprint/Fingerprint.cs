// Stand-in for Plugin.Fingerprint: the phone here has no fingerprint sensor unless a test sets
// CrossFingerprint.Availability; with a sensor, the owner's finger is accepted.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAvailability { Available, NoSensor, NoFingerprint, Unknown }

    public enum FingerprintAuthenticationResultStatus { Succeeded, NotAvailable }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason) { Title = title; Reason = reason; }
        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
    }
}

namespace Plugin.Fingerprint
{
    public class CrossFingerprint
    {
        public static CrossFingerprint Current { get; } = new CrossFingerprint();

        /// <summary>The phone's sensor (set by a test): NoSensor by default.</summary>
        public static FingerprintAvailability Availability { get; set; } = FingerprintAvailability.NoSensor;

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(Availability);

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) =>
            Task.FromResult(Availability == FingerprintAvailability.Available);

        /// <summary>
        /// In this stub the configuration is ignored and no prompt appears, and the result comes at
        /// once. The plugin shows the system dialog with Title and Reason and waits for the user.
        /// </summary>
        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config, CancellationToken cancelToken = default) =>
            Task.FromResult(new FingerprintAuthenticationResult
            {
                Status = Availability == FingerprintAvailability.Available ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.NotAvailable
            });
    }
}
