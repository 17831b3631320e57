// Stand-in for the Android base types Xamarin.Forms' Android host needs (Android.OS.Bundle, Android.App.Activity).
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        /// <summary>
        /// Nothing can be put in, so GetString always gives null; Android's Bundle has PutString.
        /// </summary>
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public bool ContainsKey(string key) => values.ContainsKey(key);
    }
}

namespace Android.App
{
    public class Activity
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() { }
    }
}
