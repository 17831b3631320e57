/*
 * Adapts Firebase Authentication on Android to the app's IAuth contract, with every method working
 * on the shared FirebaseAuth.Instance singleton and its CurrentUser. Sign-in, re-authentication
 * and token methods hand back the user's Firebase ID token, read with GetIdToken(false) and
 * awaited through AsAsync<GetTokenResult>. An empty string stands for no user or an invalid-user
 * error. Linking, password change and re-authentication act on whoever is already signed in, so a
 * sign-in call must come first.
 */
using Android.Gms.Extensions;
using Android.Gms.Tasks;
using cyviDor.Interfaces;
using cyviDor.Model;
using Firebase.Auth;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using AG = Android.Gms;
using AppAC = Plugin.CurrentActivity.CrossCurrentActivity;

namespace FireAuth.Droid
{
    public class AuthDroid : IAuth
    {
        /// <summary>
        /// Reads the token from the user on the sign-in result. Only
        /// FirebaseAuthInvalidUserException becomes an empty string; any other failure, such as a
        /// wrong password, propagates to the caller.
        /// </summary>
        public async Task<string> LoginWithEmailPassword(string email, string password)
        {
            try
            {
                var authResult = await FirebaseAuth.Instance.SignInWithEmailAndPasswordAsync(email, password);
                return (await authResult.User.GetIdToken(false).AsAsync<GetTokenResult>()).Token;
            }
            catch (FirebaseAuthInvalidUserException fbaue)
            {
                fbaue.PrintStackTrace();
                return "";
            }
        }

        public async Task<string> LoginWithAnonymously()
        {
            try
            {
                await FirebaseAuth.Instance.SignInAnonymously();
                // The anonymous sign-in result is not kept, so the token is read from CurrentUser,
                // which that sign-in has just set.
                return (await FirebaseAuth.Instance.CurrentUser.GetIdToken(false).AsAsync<GetTokenResult>()).Token;
            }
            catch (FirebaseAuthInvalidUserException fbaue)
            {
                fbaue.PrintStackTrace();
                return "";
            }
        }

        /// <summary>
        /// Returns true on success and gives back no token; creation failures propagate to the
        /// caller.
        /// </summary>
        public async Task<bool> SignUpWithEmailPassword(string email, string password)
        {
            try
            {
                await FirebaseAuth.Instance.CreateUserWithEmailAndPassword(email, password);
                return true;
            }
            catch (FirebaseAuthInvalidCredentialsException fbaice)
            {
                throw fbaice;
            }
        }

        /// <summary>
        /// Attaches the email credential to the account already signed in, typically the anonymous
        /// one from LoginWithAnonymously, so that account keeps its identity and gains an email
        /// login. It then signs in with the same email and password to return a token.
        /// </summary>
        public async Task<string> SignUpWithEmailPasswordFromGuess(string email, string password)
        {
            try
            {
                AuthCredential credential = EmailAuthProvider.GetCredential(email, password);

                await FirebaseAuth.Instance.CurrentUser.LinkWithCredential(credential);

                return await LoginWithEmailPassword(email, password);
            }
            catch (FirebaseAuthInvalidCredentialsException fbaice)
            {
                throw fbaice;
            }
        }

        /// <summary>
        /// Only sends a password-reset email and changes nothing locally; any exception is reported
        /// as false.
        /// </summary>
        public async Task<bool> UserChangePassword(string email)
        {
            try
            {
                await FirebaseAuth.Instance.SendPasswordResetEmailAsync(email);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns "OK" on success, or an empty string when nobody is signed in or the user has no
        /// email, as with an anonymous user.
        /// </summary>
        public async Task<string> ChangePassword(string oldPassword, string newPassword)
        {
            try
            {
                var user = FirebaseAuth.Instance.CurrentUser;
                if (user != null  && user.Email != null)
                {
                    var credential = EmailAuthProvider.GetCredential(user.Email, oldPassword);
                    // Firebase requires a recent sign-in before a password update, so the old
                    // password is checked first. A wrong old password makes this throw before the
                    // password changes.
                    await user.Reauthenticate(credential);
                    await user.UpdatePassword(newPassword);
                    // Signs out after the change, so the user must log in again with the new
                    // password.
                    FirebaseAuth.Instance.SignOut();
                    return "OK";
                }
                else
                {
                    return "";
                }
            }
            catch (FirebaseAuthInvalidUserException fbaue)
            {
                fbaue.PrintStackTrace();
                return "";
            }
        }

        /// <summary>
        /// Confirms the password of the current email user and returns a token, or an empty string
        /// when there is no such user.
        /// </summary>
        public async Task<string> Reauthenticate(string password)
        {
            try
            {
                var user = FirebaseAuth.Instance.CurrentUser;
                if (user != null && user.Email != null)
                {
                    var credential = EmailAuthProvider.GetCredential(user.Email, password);
                    await user.Reauthenticate(credential);
                    return (await user.GetIdToken(false).AsAsync<GetTokenResult>()).Token;
                }
                else
                {
                    return "";
                }
            }
            catch (FirebaseAuthInvalidUserException fbaue)
            {
                fbaue.PrintStackTrace();
                return "";
            }
        }


        public bool SignOut()
        {
            try
            {
                FirebaseAuth.Instance.SignOut();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Deletes the signed-in user, ignoring the given email and password. Only when nobody is
        /// signed in does it sign in with them and delete that account.
        /// </summary>
        public async Task<bool> DeleteUser(string email, string password)
        {
            try
            {
                var user = FirebaseAuth.Instance.CurrentUser;
                if (user != null)
                {
                    await user.DeleteAsync();
                }
                else
                {
                    var authResult = await FirebaseAuth.Instance.SignInWithEmailAndPasswordAsync(email, password);
                    await authResult.User.DeleteAsync();
                }

                return true;
            }
            catch (FirebaseAuthException fae)
            {
                throw fae;
            }
        }


        /// <summary>
        /// Anonymous users count as signed in here.
        /// </summary>
        public bool IsUserSigned()
        {
            if (FirebaseAuth.Instance.CurrentUser != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Returns an empty string when nobody is signed in, without contacting Firebase.
        /// </summary>
        public async Task<string> GetTokenCurrentUser()
        {
            try
            {
                var user = FirebaseAuth.Instance.CurrentUser;
                if (user != null)
                {
                    return (await user.GetIdToken(false).AsAsync<GetTokenResult>()).Token;
                }

                else
                {
                    return "";
                }

            }
            catch (FirebaseAuthException fae)
            {
                throw fae;

            }

        }

        public async Task<bool> LoginWithGoogle(string idToken, string token)
        {
            try
            {
                // Builds a Google credential from the Google ID token and access token; any
                // sign-in failure propagates.
                AuthCredential credential = GoogleAuthProvider.GetCredential(idToken, token);

                await FirebaseAuth.Instance.SignInWithCredential(credential);

                return true;

            }
            catch (FirebaseAuthException fae)
            {
                throw fae;

            }
        }

        public async Task<bool> LoginWithFacebook(string token)
        {
            try
            {
                // Builds a Facebook credential from the Facebook access token.
                AuthCredential credential = FacebookAuthProvider.GetCredential(token);

                await FirebaseAuth.Instance.SignInWithCredential(credential);

                return true;

            }
            catch (FirebaseAuthException fae)
            {
                throw fae;

            }
        }

        public Task<bool> LoginWitApple(string idToken, string token)
        {
            // The method is not async, so the exception is thrown at the call itself instead of
            // through a faulted Task.
            throw new NotSupportedException();
        }
    }
}
