/*
 * Declares Apple sign-in: availability, credential-state lookup by user id, and sign-in yielding
 * an AppleAccount.
 */
using System.Threading.Tasks;
using cyviDor.Apple.Model;

namespace cyviDor.Interfaces
{
    public interface IAppleSignInService
    {
        bool IsAvailable { get; }

        Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);

        Task<AppleAccount> SignInAsync();
    }
}
