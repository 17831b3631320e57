// Stands for Plugin.GoogleClient: Google sign-in with the device's Google account (CYVIDOR_GOOGLE_ACCOUNT = "email,GivenName,FamilyName").
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    public enum GoogleActionStatus
    {
        Canceled,
        Unauthorized,
        Completed,
        Error
    }

    public class GoogleUser
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string GivenName { get; set; }

        public string FamilyName { get; set; }

        public string Email { get; set; }
    }

    public class GoogleClientResultEventArgs<T> : EventArgs
    {
        public GoogleClientResultEventArgs(T data, GoogleActionStatus status, string message = "")
        {
            Data = data;
            Status = status;
            Message = message;
        }

        public T Data { get; }

        public GoogleActionStatus Status { get; }

        public string Message { get; }
    }

    public class GoogleResponse<T>
    {
        public GoogleResponse(GoogleClientResultEventArgs<T> eventArgs)
        {
            Data = eventArgs.Data;
            Status = eventArgs.Status;
            Message = eventArgs.Message;
        }

        public T Data { get; }

        public GoogleActionStatus Status { get; }

        public string Message { get; }
    }

    public interface IGoogleClientManager
    {
        event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;

        string AccessToken { get; }

        string IdToken { get; }

        Task<GoogleResponse<GoogleUser>> LoginAsync();

        void Logout();
    }

    public class GoogleClientBaseException : Exception
    {
        public GoogleClientBaseException(string message) : base(message)
        {
        }
    }

    public class GoogleClientSignInNetworkErrorException : GoogleClientBaseException
    {
        public GoogleClientSignInNetworkErrorException(string message) : base(message)
        {
        }
    }

    public class GoogleClientSignInCanceledErrorException : GoogleClientBaseException
    {
        public GoogleClientSignInCanceledErrorException(string message) : base(message)
        {
        }
    }

    public class GoogleClientSignInInvalidAccountErrorException : GoogleClientBaseException
    {
        public GoogleClientSignInInvalidAccountErrorException(string message) : base(message)
        {
        }
    }

    public class GoogleClientSignInInternalErrorException : GoogleClientBaseException
    {
        public GoogleClientSignInInternalErrorException(string message) : base(message)
        {
        }
    }

    public class GoogleClientNotInitializedErrorException : GoogleClientBaseException
    {
        public GoogleClientNotInitializedErrorException(string message) : base(message)
        {
        }
    }
}

namespace Plugin.GoogleClient
{
    public static class CrossGoogleClient
    {
        public static IGoogleClientManager Current { get; } = new GoogleClientManager();
    }

    internal class GoogleClientManager : IGoogleClientManager
    {
        public event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;

        public string AccessToken { get; private set; }

        public string IdToken { get; private set; }

        /// <summary>
        /// No account picker appears, the status is never Canceled and none of the GoogleClient
        /// exceptions is thrown, unlike the real plugin, which shows Google's sign-in screen and
        /// can fail with those.
        /// </summary>
        public Task<GoogleResponse<GoogleUser>> LoginAsync()
        {
            GoogleClientResultEventArgs<GoogleUser> result;
            string account = Environment.GetEnvironmentVariable("CYVIDOR_GOOGLE_ACCOUNT");
            if (string.IsNullOrWhiteSpace(account))
            {
                result = new GoogleClientResultEventArgs<GoogleUser>(null, GoogleActionStatus.Error, "There is no Google account on this device.");
            }
            else
            {
                string[] parts = account.Split(',');
                GoogleUser user = new GoogleUser
                {
                    Email = parts[0].Trim(),
                    GivenName = parts.Length > 1 ? parts[1].Trim() : "",
                    FamilyName = parts.Length > 2 ? parts[2].Trim() : ""
                };
                user.Name = (user.GivenName + " " + user.FamilyName).Trim();
                user.Id = AccountId(user.Email);
                // The third part is random text, so this RS256-headed token has no signature that
                // Google's keys would verify.
                IdToken = SignedToken(new Dictionary<string, object>
                {
                    ["iss"] = "https://accounts.google.com",
                    ["sub"] = user.Id,
                    ["email"] = user.Email,
                    ["name"] = user.Name,
                    ["given_name"] = user.GivenName,
                    ["family_name"] = user.FamilyName,
                    ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds()
                });
                // Random text that no Google API would accept as an access token.
                AccessToken = "ya29." + RandomText(36);
                result = new GoogleClientResultEventArgs<GoogleUser>(user, GoogleActionStatus.Completed, "");
            }
            OnLogin?.Invoke(this, result);
            return Task.FromResult(new GoogleResponse<GoogleUser>(result));
        }

        public void Logout()
        {
            AccessToken = null;
            IdToken = null;
        }

        // A stable numeric account id for the e-mail, as Google's "sub".
        internal static string AccountId(string email)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant()));
            return BitConverter.ToUInt64(hash, 0).ToString();
        }

        // A JWT-shaped token carrying the account's claims (header.payload.signature).
        internal static string SignedToken(Dictionary<string, object> claims)
        {
            return Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}")) + "."
                + Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims)) + "."
                + RandomText(43);
        }

        internal static string RandomText(int bytes)
        {
            return Base64Url(RandomNumberGenerator.GetBytes(bytes));
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }
    }
}
