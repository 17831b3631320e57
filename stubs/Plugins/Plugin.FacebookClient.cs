// Stands for Plugin.FacebookClient: Facebook login and Graph user data for the device's account (CYVIDOR_FACEBOOK_ACCOUNT = "email,GivenName,FamilyName").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Plugin.GoogleClient;

namespace Plugin.FacebookClient
{
    public enum FacebookActionStatus
    {
        Canceled,
        Unauthorized,
        Completed,
        Error
    }

    public enum FacebookPermissionType
    {
        Read,
        Publish
    }

    public class FacebookResponse<T>
    {
        public FacebookResponse(T data, FacebookActionStatus status, string message = "")
        {
            Data = data;
            Status = status;
            Message = message;
        }

        public T Data { get; }

        public FacebookActionStatus Status { get; }

        public string Message { get; }
    }

    public interface IFacebookClient
    {
        bool IsLoggedIn { get; }

        string ActiveToken { get; }

        Task<FacebookResponse<bool>> LoginAsync(string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read);

        Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read);

        void Logout();
    }

    public static class CrossFacebookClient
    {
        public static IFacebookClient Current { get; } = new FacebookClientManager();
    }

    internal class FacebookClientManager : IFacebookClient
    {
        private Dictionary<string, string> profile;

        public bool IsLoggedIn => ActiveToken != null;

        public string ActiveToken { get; private set; }

        /// <summary>
        /// Permissions and permissionType are ignored and no login screen appears, while
        /// Plugin.FacebookClient asks the user to grant the requested permissions.
        /// </summary>
        public Task<FacebookResponse<bool>> LoginAsync(string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read)
        {
            string account = Environment.GetEnvironmentVariable("CYVIDOR_FACEBOOK_ACCOUNT");
            if (string.IsNullOrWhiteSpace(account))
            {
                return Task.FromResult(new FacebookResponse<bool>(false, FacebookActionStatus.Error, "There is no Facebook account on this device."));
            }
            string[] parts = account.Split(',');
            profile = new Dictionary<string, string>
            {
                ["email"] = parts[0].Trim(),
                ["first_name"] = parts.Length > 1 ? parts[1].Trim() : "",
                ["last_name"] = parts.Length > 2 ? parts[2].Trim() : ""
            };
            profile["name"] = (profile["first_name"] + " " + profile["last_name"]).Trim();
            profile["id"] = GoogleClientManager.AccountId("facebook:" + profile["email"]);
            // The token carries what Facebook's servers know of it (read by the Firebase stand-in).
            ActiveToken = GoogleClientManager.SignedToken(new Dictionary<string, object> { ["id"] = profile["id"], ["email"] = profile["email"] });
            return Task.FromResult(new FacebookResponse<bool>(true, FacebookActionStatus.Completed));
        }

        // The Graph API's "me" answer: the id and each requested field the account has.
        public Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read)
        {
            if (!IsLoggedIn)
            {
                return Task.FromResult(new FacebookResponse<string>(null, FacebookActionStatus.Unauthorized, "The user is not logged in to Facebook."));
            }
            Dictionary<string, string> data = new Dictionary<string, string> { ["id"] = profile["id"] };
            // Fields other than id, email, first_name, last_name and name are dropped, whereas the
            // Graph API can return many more, such as picture.
            foreach (string field in fields.Where(f => profile.ContainsKey(f)))
            {
                data[field] = profile[field];
            }
            return Task.FromResult(new FacebookResponse<string>(JsonSerializer.Serialize(data), FacebookActionStatus.Completed));
        }

        public void Logout()
        {
            ActiveToken = null;
            profile = null;
        }
    }
}
