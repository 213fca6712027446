// Stand-in for the Plugin.Maui.Biometric package, which no registry here serves. The fingerprint
// reader is the phone's: it reports no biometric hardware unless the phone stand-in or a test sets
// what it reports.
namespace Plugin.Maui.Biometric;

public enum AuthenticatorStrength { Strong, Weak }

public enum BiometricHwStatus { Success, Failure, NoHardware, NotEnrolled, Unavailable }

public enum BiometricResponseStatus { Success, Failure }

public class AuthenticationRequest
{
    public string Title { get; set; } = "";
    public string NegativeText { get; set; } = "";
}

public class AuthenticationResponse
{
    public BiometricResponseStatus Status { get; set; }
}

public interface IBiometric
{
    Task<BiometricHwStatus> GetAuthenticationStatusAsync(AuthenticatorStrength authStrength);
    Task<AuthenticationResponse> AuthenticateAsync(AuthenticationRequest request, CancellationToken token);
}

public class BiometricAuthenticationService : IBiometric
{
    public static IBiometric Default { get; } = new BiometricAuthenticationService();

    /// <summary>What the reader reports and how its prompt ends.</summary>
    public static BiometricHwStatus HardwareStatus { get; set; } = BiometricHwStatus.NoHardware;
    public static BiometricResponseStatus PromptAnswer { get; set; } = BiometricResponseStatus.Failure;

    public Task<BiometricHwStatus> GetAuthenticationStatusAsync(AuthenticatorStrength authStrength) =>
        Task.FromResult(HardwareStatus);

    public Task<AuthenticationResponse> AuthenticateAsync(AuthenticationRequest request, CancellationToken token) =>
        Task.FromResult(new AuthenticationResponse { Status = PromptAnswer });
}
