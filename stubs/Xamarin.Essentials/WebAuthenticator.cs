// Stands for Xamarin.Essentials' WebAuthenticator: the phone's browser, and the activity that takes its callback URL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(Uri uri)
        {
            foreach (string part in (uri.Fragment.TrimStart('#') + "&" + uri.Query.TrimStart('?')).Split('&'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                int equals = part.IndexOf('=');
                string key = Uri.UnescapeDataString((equals < 0 ? part : part.Substring(0, equals)).Replace('+', ' '));
                string value = equals < 0 ? "" : Uri.UnescapeDataString(part.Substring(equals + 1).Replace('+', ' '));
                Properties[key] = value;
            }
        }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public string Get(string key)
        {
            return Properties.TryGetValue(key, out string value) ? value : null;
        }
    }

    // Base of the app's activity that Android starts with the callback URL (by its [IntentFilter]).
    public abstract class WebAuthenticatorCallbackActivity
    {
        public Intent Intent { get; internal set; }

        /// <summary>
        /// Takes no Bundle and the class derives from no Activity; the library's callback activity
        /// is an Android Activity whose OnCreate receives a Bundle.
        /// </summary>
        protected virtual void OnCreate()
        {
            WebAuthenticator.OnResume(Intent);
        }

        internal void Start(Intent intent)
        {
            Intent = intent;
            OnCreate();
        }
    }

    public static class WebAuthenticator
    {
        private static TaskCompletionSource<WebAuthenticatorResult> pending;

        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            TaskCompletionSource<WebAuthenticatorResult> tcs = new TaskCompletionSource<WebAuthenticatorResult>();
            pending?.TrySetCanceled();
            pending = tcs;

            DeviceActions.Record("browser " + url.AbsoluteUri);
            Uri location = await Browse(url);

            Type activity = FindActivity(location);
            if (activity == null)
            {
                pending = null;
                throw new InvalidOperationException("No activity found to handle " + location.AbsoluteUri);
            }
            WebAuthenticatorCallbackActivity instance = (WebAuthenticatorCallbackActivity)Activator.CreateInstance(activity);
            instance.Start(new Intent(Intent.ActionView, location));
            return await tcs.Task;
        }

        // Called by the callback activity with the URL Android handed it.
        internal static void OnResume(Intent intent)
        {
            TaskCompletionSource<WebAuthenticatorResult> tcs = pending;
            pending = null;
            tcs?.TrySetResult(new WebAuthenticatorResult(intent.Data));
        }

        // Follows the pages' redirects until one points at an app's (non-http) scheme.
        private static async Task<Uri> Browse(Uri url)
        {
            using (HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = true }))
            {
                Uri current = url;
                for (int hops = 0; hops < 20; hops++)
                {
                    using (HttpResponseMessage response = await http.GetAsync(current))
                    {
                        Uri next = response.Headers.Location;
                        if (next == null)
                        {
                            throw new TaskCanceledException("The page " + current.AbsoluteUri + " returned " + (int)response.StatusCode + " without going back to the app.");
                        }
                        if (!next.IsAbsoluteUri)
                        {
                            next = new Uri(current, next);
                        }
                        if (next.Scheme != Uri.UriSchemeHttp && next.Scheme != Uri.UriSchemeHttps)
                        {
                            return next;
                        }
                        current = next;
                    }
                }
                throw new TaskCanceledException("Too many redirects from " + url.AbsoluteUri);
            }
        }

        // What Android does with the manifest: the activity whose intent filter takes the URL's scheme and host.
        private static Type FindActivity(Uri uri)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    if (type.IsAbstract || !typeof(WebAuthenticatorCallbackActivity).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    foreach (IntentFilterAttribute filter in type.GetCustomAttributes<IntentFilterAttribute>())
                    {
                        // Categories are not checked here; Android also needs the filter to list
                        // the default and browsable categories before a browser's redirect can
                        // start the activity.
                        if (filter.Actions != null && filter.Actions.Contains(Intent.ActionView)
                            && string.Equals(filter.DataScheme, uri.Scheme, StringComparison.OrdinalIgnoreCase)
                            && (filter.DataHost == null || string.Equals(filter.DataHost, uri.Host, StringComparison.OrdinalIgnoreCase)))
                        {
                            return type;
                        }
                    }
                }
            }
            return null;
        }
    }
}
