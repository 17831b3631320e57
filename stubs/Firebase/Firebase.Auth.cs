// Stands for Xamarin.Firebase.Auth: Firebase accounts (e-mail/password, anonymous, Google, Facebook) kept in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using GmsTask = Android.Gms.Tasks.Task;

namespace Firebase
{
    public class FirebaseException : Java.Lang.Exception
    {
        public FirebaseException(string message) : base(message)
        {
        }
    }
}

namespace Firebase.Auth
{
    public class FirebaseAuthException : FirebaseException
    {
        public FirebaseAuthException(string message) : base(message)
        {
        }
    }

    public class FirebaseAuthInvalidUserException : FirebaseAuthException
    {
        public FirebaseAuthInvalidUserException(string message) : base(message)
        {
        }
    }

    public class FirebaseAuthInvalidCredentialsException : FirebaseAuthException
    {
        public FirebaseAuthInvalidCredentialsException(string message) : base(message)
        {
        }
    }

    public class FirebaseAuthWeakPasswordException : FirebaseAuthInvalidCredentialsException
    {
        public FirebaseAuthWeakPasswordException(string message) : base(message)
        {
        }
    }

    public class FirebaseAuthUserCollisionException : FirebaseAuthException
    {
        public FirebaseAuthUserCollisionException(string message) : base(message)
        {
        }
    }

    public class AuthCredential
    {
        internal AuthCredential(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        internal string Email { get; set; }

        internal string Password { get; set; }

        internal string Token { get; set; }
    }

    public static class EmailAuthProvider
    {
        public static AuthCredential GetCredential(string email, string password)
        {
            return new AuthCredential("password") { Email = email, Password = password };
        }
    }

    public static class GoogleAuthProvider
    {
        public static AuthCredential GetCredential(string idToken, string accessToken)
        {
            // The accessToken argument is ignored, so a credential made from an access token alone
            // has a null Token and ProviderLink rejects it as malformed; Firebase accepts either
            // token.
            return new AuthCredential("google.com") { Token = idToken };
        }
    }

    public static class FacebookAuthProvider
    {
        public static AuthCredential GetCredential(string accessToken)
        {
            return new AuthCredential("facebook.com") { Token = accessToken };
        }
    }

    public class GetTokenResult
    {
        internal GetTokenResult(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public interface IAuthResult
    {
        FirebaseUser User { get; }
    }

    internal class AuthResult : IAuthResult
    {
        public AuthResult(FirebaseUser user)
        {
            User = user;
        }

        public FirebaseUser User { get; }
    }

    public class FirebaseUser
    {
        internal FirebaseUser(string uid)
        {
            Uid = uid;
        }

        public string Uid { get; }

        public string Email => UserStore.Read(file => file.Find(Uid)?.Email);

        public bool IsAnonymous => UserStore.Read(file => file.Find(Uid)?.IsAnonymous ?? false);

        public GmsTask GetIdToken(bool forceRefresh)
        {
            return GmsTask.Run(() => UserStore.Change(file =>
            {
                UserRecord user = file.Existing(Uid);
                if (forceRefresh || string.IsNullOrEmpty(user.IdToken))
                {
                    // The ID token here is a random string that stays until forceRefresh or the
                    // next sign-in, unlike Firebase, which issues a signed JWT that expires after
                    // an hour.
                    user.IdToken = UserStore.NewToken();
                }
                return new GetTokenResult(user.IdToken);
            }));
        }

        // Turns this (anonymous) account into one that also signs in with the credential.
        public GmsTask LinkWithCredential(AuthCredential credential)
        {
            return GmsTask.Run(() => UserStore.Change(file =>
            {
                UserRecord user = file.Existing(Uid);
                if (credential.Provider == "password")
                {
                    UserStore.CheckNewAccount(file, credential.Email, credential.Password);
                    user.Email = credential.Email.Trim();
                    UserStore.SetPassword(user, credential.Password);
                }
                else
                {
                    string link = UserStore.ProviderLink(credential, out string email);
                    if (file.Users.Any(u => u.Providers.Contains(link)))
                    {
                        throw new FirebaseAuthUserCollisionException("This credential is already associated with a different user account.");
                    }
                    user.Providers.Add(link);
                    user.Email = user.Email ?? email;
                }
                user.IsAnonymous = false;
                return new AuthResult(this);
            }));
        }

        public GmsTask Reauthenticate(AuthCredential credential)
        {
            return GmsTask.Run(() => UserStore.Change<object>(file =>
            {
                UserRecord user = file.Existing(Uid);
                if (credential.Provider == "password")
                {
                    if (!string.Equals(user.Email, credential.Email?.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        throw new FirebaseAuthInvalidUserException("The supplied credentials do not correspond to the previously signed in user.");
                    }
                    UserStore.CheckPassword(user, credential.Password);
                }
                else if (!user.Providers.Contains(UserStore.ProviderLink(credential, out string email)))
                {
                    throw new FirebaseAuthInvalidUserException("The supplied credentials do not correspond to the previously signed in user.");
                }
                return null;
            }));
        }

        /// <summary>
        /// No recent sign-in is required here; Firebase throws
        /// FirebaseAuthRecentLoginRequiredException when the last sign-in is too old.
        /// </summary>
        public GmsTask UpdatePassword(string password)
        {
            return GmsTask.Run(() => UserStore.Change<object>(file =>
            {
                UserRecord user = file.Existing(Uid);
                UserStore.CheckPasswordStrength(password);
                UserStore.SetPassword(user, password);
                return null;
            }));
        }

        /// <summary>
        /// As with UpdatePassword, this stub deletes without asking for a recent sign-in, unlike
        /// Firebase.
        /// </summary>
        public System.Threading.Tasks.Task DeleteAsync()
        {
            return GmsTask.Run(() => UserStore.Change<object>(file =>
            {
                file.Users.Remove(file.Existing(Uid));
                if (file.CurrentUid == Uid)
                {
                    file.CurrentUid = null;
                }
                return null;
            })).Work;
        }
    }

    public class FirebaseAuth
    {
        public static FirebaseAuth Instance { get; } = new FirebaseAuth();

        // The signed-in account survives a restart, as on a phone.
        public FirebaseUser CurrentUser => UserStore.Read(file => file.Find(file.CurrentUid) == null ? null : new FirebaseUser(file.CurrentUid));

        public async System.Threading.Tasks.Task<IAuthResult> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            return (IAuthResult)await SignInWithCredential(EmailAuthProvider.GetCredential(email, password)).Work;
        }

        public GmsTask SignInWithCredential(AuthCredential credential)
        {
            return GmsTask.Run(() => UserStore.Change(file =>
            {
                UserRecord user;
                if (credential.Provider == "password")
                {
                    user = file.Users.FirstOrDefault(u => string.Equals(u.Email, credential.Email?.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (user == null)
                    {
                        throw new FirebaseAuthInvalidUserException("There is no user record corresponding to this identifier. The user may have been deleted.");
                    }
                    UserStore.CheckPassword(user, credential.Password);
                }
                else
                {
                    string link = UserStore.ProviderLink(credential, out string email);
                    user = file.Users.FirstOrDefault(u => u.Providers.Contains(link))
                        ?? file.Users.FirstOrDefault(u => email != null && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
                    if (user == null)
                    {
                        user = file.Add(email, false);
                    }
                    if (!user.Providers.Contains(link))
                    {
                        user.Providers.Add(link);
                    }
                }
                return SignIn(file, user);
            }));
        }

        // An anonymous account; an anonymous user already signed in is kept.
        public GmsTask SignInAnonymously()
        {
            return GmsTask.Run(() => UserStore.Change(file =>
            {
                UserRecord user = file.Find(file.CurrentUid);
                if (user == null || !user.IsAnonymous)
                {
                    user = file.Add(null, true);
                }
                return SignIn(file, user);
            }));
        }

        public GmsTask CreateUserWithEmailAndPassword(string email, string password)
        {
            return GmsTask.Run(() => UserStore.Change(file =>
            {
                UserStore.CheckNewAccount(file, email, password);
                UserRecord user = file.Add(email.Trim(), false);
                UserStore.SetPassword(user, password);
                return SignIn(file, user);
            }));
        }

        public System.Threading.Tasks.Task SendPasswordResetEmailAsync(string email)
        {
            return GmsTask.Run(() => UserStore.Read(file =>
            {
                if (!file.Users.Any(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    throw new FirebaseAuthInvalidUserException("There is no user record corresponding to this identifier. The user may have been deleted.");
                }
                // Only a console line is written and no e-mail is sent, unlike Firebase, which
                // mails a reset link.
                Console.Out.WriteLine("[firebase] password reset e-mail sent to " + email.Trim());
                return (object)null;
            })).Work;
        }

        public void SignOut()
        {
            UserStore.Change(file =>
            {
                file.CurrentUid = null;
                return (object)null;
            });
        }

        private static IAuthResult SignIn(UserFile file, UserRecord user)
        {
            user.IdToken = UserStore.NewToken();
            file.CurrentUid = user.Uid;
            return new AuthResult(new FirebaseUser(user.Uid));
        }
    }

    internal class UserRecord
    {
        public string Uid { get; set; }

        public string Email { get; set; }

        public string PasswordSalt { get; set; }

        public string PasswordHash { get; set; }

        public bool IsAnonymous { get; set; }

        public List<string> Providers { get; set; } = new List<string>();

        public string IdToken { get; set; }
    }

    internal class UserFile
    {
        public string CurrentUid { get; set; }

        public List<UserRecord> Users { get; set; } = new List<UserRecord>();

        public UserRecord Find(string uid)
        {
            return uid == null ? null : Users.FirstOrDefault(u => u.Uid == uid);
        }

        public UserRecord Existing(string uid)
        {
            return Find(uid) ?? throw new FirebaseAuthInvalidUserException("There is no user record corresponding to this identifier. The user may have been deleted.");
        }

        public UserRecord Add(string email, bool anonymous)
        {
            UserRecord user = new UserRecord { Uid = UserStore.NewUid(), Email = email, IsAnonymous = anonymous };
            Users.Add(user);
            return user;
        }
    }

    // $CYVIDOR_DATA/firebase-users.json (default $HOME/.cyvidor).
    internal static class UserStore
    {
        private static readonly object gate = new object();

        private static string FilePath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("CYVIDOR_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cyvidor");
                }
                return Path.Combine(folder, "firebase-users.json");
            }
        }

        public static T Read<T>(Func<UserFile, T> read)
        {
            lock (gate)
            {
                return read(Load());
            }
        }

        // Saves only when the change succeeds.
        public static T Change<T>(Func<UserFile, T> change)
        {
            lock (gate)
            {
                UserFile file = Load();
                T result = change(file);
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true }));
                return result;
            }
        }

        private static UserFile Load()
        {
            string path = FilePath;
            return File.Exists(path) ? JsonSerializer.Deserialize<UserFile>(File.ReadAllText(path)) ?? new UserFile() : new UserFile();
        }

        public static string NewToken()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }

        public static string NewUid()
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, 28).Select(i => letters[RandomNumberGenerator.GetInt32(letters.Length)]).ToArray());
        }

        public static void CheckNewAccount(UserFile file, string email, string password)
        {
            if (email == null || !Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                throw new FirebaseAuthInvalidCredentialsException("The email address is badly formatted.");
            }
            if (file.Users.Any(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                throw new FirebaseAuthUserCollisionException("The email address is already in use by another account.");
            }
            CheckPasswordStrength(password);
        }

        public static void CheckPasswordStrength(string password)
        {
            if (password == null || password.Length < 6)
            {
                throw new FirebaseAuthWeakPasswordException("The given password is invalid. [ Password should be at least 6 characters ]");
            }
        }

        public static void SetPassword(UserRecord user, string password)
        {
            user.PasswordSalt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            user.PasswordHash = Hash(user.PasswordSalt, password);
            if (!user.Providers.Contains("password"))
            {
                user.Providers.Add("password");
            }
        }

        public static void CheckPassword(UserRecord user, string password)
        {
            if (user.PasswordHash == null || password == null || user.PasswordHash != Hash(user.PasswordSalt, password))
            {
                throw new FirebaseAuthInvalidCredentialsException("The password is invalid or the user does not have a password.");
            }
        }

        private static string Hash(string salt, string password)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));
        }

        // What the provider's servers say about the token: its account id (and e-mail) from the token's claims.
        public static string ProviderLink(AuthCredential credential, out string email)
        {
            email = null;
            try
            {
                // Claims are read from the token's middle part without checking its signature or
                // expiry, unlike Firebase, which verifies the token with the provider.
                string payload = credential.Token.Split('.')[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                using (JsonDocument claims = JsonDocument.Parse(Convert.FromBase64String(payload)))
                {
                    JsonElement root = claims.RootElement;
                    if (root.TryGetProperty("email", out JsonElement mail))
                    {
                        email = mail.GetString();
                    }
                    string id = root.TryGetProperty("sub", out JsonElement sub) ? sub.GetString() : root.GetProperty("id").GetString();
                    return credential.Provider + ":" + id;
                }
            }
            catch (Exception)
            {
                throw new FirebaseAuthInvalidCredentialsException("The supplied auth credential is malformed or has expired.");
            }
        }
    }
}
