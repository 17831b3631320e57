using Android.App;
using Android.Content.PM;
using Xamarin.Essentials;

namespace cyviDor.Droid
{
    /// <summary>
    /// NoHistory keeps this redirect screen off the back stack, and Browsable lets browsers open
    /// it.
    /// </summary>
    [Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTop)]
	[IntentFilter(new[] { Android.Content.Intent.ActionView },
		Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
        DataScheme = "io.example.native", DataHost = "callback")]
	public class WebAuthenticationCallbackActivity : WebAuthenticatorCallbackActivity
    {
    }
}
