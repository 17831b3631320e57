/*
 * Starts the app fresh and checks that the welcome page shows the Google and Facebook sign-in
 * buttons but not Apple.
 */
using cyviDor.Resources;
using Xamarin.Forms;
using Xunit;
using static cyviDor.Tests.Phone;

namespace cyviDor.Tests
{
    public class StartTests
    {
        [Fact]
        public void J1_WelcomeSignsInAnonymouslyAndShowsTheButtonsTheConfigAsks()
        {
            StartNew();
            Page<WelcomePage>();
            var screen = See("BtnLoginGoogle");
            Assert.Contains("BtnLoginFacebook", screen);
            Assert.DoesNotContain("BtnLoginApple", screen);
            // A non-empty AuthToken must already be stored, read on the UI thread.
            Assert.False(string.IsNullOrEmpty((string)TextScreen.OnUi(() => Application.Current.Properties["AuthToken"])));
        }
    }
}
