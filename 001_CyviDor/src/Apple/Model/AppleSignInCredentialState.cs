/*
 * Lists the credential states an Apple sign-in lookup can report.
 */
namespace cyviDor.Apple.Model
{
    public enum AppleSignInCredentialState
    {
        Authorized,
        Revoked,
        NotFound,
        Unknown
    }
}
