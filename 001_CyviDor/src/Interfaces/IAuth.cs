/*
 * Declares the authentication operations the app calls: email/password and anonymous login,
 * sign-up, password changes, reauthentication, sign-out, user deletion, token retrieval, and login
 * with Google, Facebook or Apple tokens. Results are strings or bools whose meaning is left to
 * each implementation.
 */
using System.Threading.Tasks;

namespace cyviDor.Interfaces
{
    public interface IAuth
    {
        Task<string> LoginWithEmailPassword(string email, string password);

        Task<string> LoginWithAnonymously();

        Task<bool> SignUpWithEmailPassword(string email, string password);

        Task<string> SignUpWithEmailPasswordFromGuess(string email, string password);

        Task<bool> UserChangePassword(string email);

        Task<string> ChangePassword(string oldPassword, string newPassword);

        bool SignOut();

        Task<bool> DeleteUser(string email, string password);

        Task<string> Reauthenticate(string password);

        bool IsUserSigned();

        Task<string> GetTokenCurrentUser();

        Task<bool> LoginWithGoogle(string idToken, string token);

        Task<bool> LoginWithFacebook(string token);

        Task<bool> LoginWitApple(string idToken, string token);
    }
}
