/*
 * End-to-end tests of the account journeys, driven through the statically imported Phone helpers.
 * StartNew takes optional googleAccount and facebookAccount strings of the form
 * "email,first,last". Do sends text commands such as "tap X" or "type field value", and See,
 * Page<T> and Alert check what the app shows. Results are also checked against the backend through
 * BackendUser. Register, SignIn, Welcome and SignedInWithGoogle are internal, so other test
 * classes in the assembly can call them. Each test makes its own addresses with NewEmail, so no
 * two tests or runs share a backend user.
 */
using System;
using System.IO;
using System.Net.Http;
using cyviDor.Resources;
using cyviDor.View;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static cyviDor.Tests.Phone;

namespace cyviDor.Tests
{
    // J2-J7, J9, J29: guest, create account, sign in, forgot password, Google, Facebook, side menu, sign out.
    public class AccountTests
    {
        internal static string NewEmail(string who) => who + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.io";

        /// <summary>
        /// Blocks on a GET of Backend + "user/" + email. An empty body or the literal "null" maps
        /// to null, so J3 can assert that no user exists yet; any other body is parsed and throws
        /// if it is not a JSON object.
        /// </summary>
        internal static JObject BackendUser(string email)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Add("Authorization", "Bearer test");
            var body = http.GetStringAsync(Backend + "user/" + email).GetAwaiter().GetResult();
            return string.IsNullOrWhiteSpace(body) || body.Trim() == "null" ? null : JObject.Parse(body);
        }

        /// <summary>A new phone whose Google account signs in; the menu shows the welcome points.</summary>
        internal static string SignedInWithGoogle(string who)
        {
            var email = NewEmail(who);
            // The device account's first name "Gina" shows up upper-cased in the menu header, next
            // to the 500 welcome points every new user gets.
            StartNew(googleAccount: email + ",Gina,Green");
            Welcome();
            Do("tap BtnLoginGoogle");
            See("GINA 500 points");
            return email;
        }

        /// <summary>The welcome page once the config has come (the social buttons shown).</summary>
        internal static void Welcome()
        {
            Page<WelcomePage>();
            See("BtnLoginGoogle");
        }

        /// <summary>
        /// Retypes all six fields on every call, so a test can call it again on the same
        /// RegisterPage after an alert without clearing anything first.
        /// </summary>
        static void FillRegister(string first, string last, string phone, string email, string pass, string confirm)
        {
            Do("type firstName " + first);
            Do("type lastName " + last);
            Do("type phone " + phone);
            Do("type email " + email);
            Do("type password " + pass);
            Do("type confirmPassword " + confirm);
            Do("tap BtnRegister");
        }

        /// <summary>From the welcome page: create the account, ending on LoginPage.</summary>
        internal static void Register(string email, string pass, string first = "Bob")
        {
            Welcome();
            Do("tap createAccount");
            Page<RegisterPage>();
            // The phone number has exactly 10 digits, the minimum the validator test checks. The
            // default first name "Bob" has 3 letters, the lower bound of the name length rule.
            FillRegister(first, "Smith", "3001234567", email, pass, pass);
            Alert("Account created");
            Page<LoginPage>();
        }

        internal static void SignIn(string email, string pass, bool remember = false)
        {
            Page<LoginPage>();
            Do("type user " + email);
            Do("type password " + pass);
            // SwitchStoreLogin has to be on for J4 to land on MenuPage after Restart. J29 then
            // checks that sign-out removes the stored "loginPass".
            if (remember) Do("tap SwitchStoreLogin");
            Do("tap BtnLogin");
        }

        /// <summary>
        /// Keeps the text after the first "--- side menu ---" marker, which comes from what See
        /// returns. If the marker is missing, index 1 is out of range and the test fails there.
        /// </summary>
        static string SideMenu() => See("Sign out").Split("--- side menu ---")[1];

        [Fact]
        public void J2_GuestGetsTheMenuWithoutTheWaitList()
        {
            StartNew();
            Welcome();
            Do("tap Continue as guest");
            Page<MenuPage>();
            See("Classic Burger");
            var menu = SideMenu();
            Assert.Contains("My orders", menu);
            // A guest gets no wait list. J4 asserts the opposite for a signed-in user.
            Assert.DoesNotContain("Wait list", menu);
        }

        [Fact]
        public void J3_CreateAccount_ValidatorThenPasswordsThenAccountWithWelcomePoints()
        {
            StartNew();
            Welcome();
            Do("tap createAccount");
            var email = NewEmail("reg");
            // The steps run in a set order: the 2-letter first name trips the validator first,
            // then mismatched passwords are rejected and leave no backend user, and only the
            // third, valid attempt creates one.
            FillRegister("Al", "Smith", "3001234567", email, "secret1", "secret1");
            Alert("'First Name' must be between 3 and 20 characters");
            FillRegister("Alan", "Smith", "3001234567", email, "secret1", "secret2");
            Alert(AppResources.MessageCreateAccountErrorPassword);
            Assert.Null(BackendUser(email));
            FillRegister("Alan", "Smith", "3001234567", email, "secret1", "secret1");
            Alert("Account created");
            Page<LoginPage>();
            var user = BackendUser(email);
            Assert.Equal("Alan", (string)user["firstName"]);
            Assert.Equal(500, (int)user["rewards"]["totalPoints"]);
            Assert.True((bool)user["rewards"]["active"]);
            // If CYVIDOR_DATA is not set, GetEnvironmentVariable returns null and Path.Combine
            // throws instead of the assertion failing.
            Assert.Contains(email, File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("CYVIDOR_DATA"), "firebase-users.json")));
        }

        [Fact]
        public void UserValidator_NamesPhoneAndEmailRules()
        {
            StartNew();
            Welcome();
            Do("tap createAccount");
            var cases = new[]
            {
                ("Al", "Smith", "3001234567", "x@test.io", "'First Name' must be between 3 and 20 characters"),
                ("Al3x", "Smith", "3001234567", "x@test.io", "'First Name' is not in the correct format"),
                ("Alan", "Li", "3001234567", "x@test.io", "'Last Name' must be between 3 and 20 characters"),
                ("Alan", "Sm1th", "3001234567", "x@test.io", "'Last Name' is not in the correct format"),
                ("Alan", "Smith", "300123", "x@test.io", "'Phone' must be at least 10 characters"),
                ("Alan", "Smith", "3001234567", "not-an-email", AppResources.MessageCreateAccountErrorEmail),
            };
            foreach (var (first, last, phone, email, message) in cases)
            {
                FillRegister(first, last, phone, email, "secret1", "secret1");
                Alert(message);
            }
            Page<RegisterPage>();
        }

        [Fact]
        public void J4_SignIn_ErrorsThenTheUsersMenuAndSignedInAgainAfterRestart()
        {
            StartNew();
            var email = NewEmail("sign");
            Register(email, "secret1");
            // The form is still empty here, so this checks the missing email/password alert before
            // any wrong credentials are tried.
            Do("tap BtnLogin");
            Alert(AppResources.MessageValidationEmailPasswordEnter);
            SignIn(email, "wrong99");
            // A wrong password for a known user gives a different alert from an unknown email on
            // the next step.
            Alert("password is invalid");
            SignIn(NewEmail("nobody"), "secret1");
            Alert(AppResources.MessageValidationEmailPasswordIncorrect);
            SignIn(email, "secret1", remember: true);
            Page<MenuPage>();
            See("BOB 500 points");
            Assert.Contains("Wait list", SideMenu());

            Restart();
            Page<MenuPage>();
            See("BOB 500 points");
        }

        [Fact]
        public void J5_ForgotPassword_EmptyThenRegisteredEmail()
        {
            StartNew();
            var email = NewEmail("forgot");
            Register(email, "secret1");
            Do("tap BtnForgotPassword");
            Page<ForgetPassword>();
            // An empty address and an unregistered one both give the same error alert, and only a
            // registered one moves on to confirmation.
            Do("tap Send");
            Alert(AppResources.MessageForgetEmailError);
            Do("type email " + NewEmail("nobody"));
            Do("tap Send");
            Alert(AppResources.MessageForgetEmailError);
            Do("type email " + email);
            Do("tap Send");
            Alert(AppResources.MessageForgetEmailConfirmation);
            Page<LoginPage>();
        }

        [Theory]
        [InlineData("BtnLoginGoogle", true)]
        [InlineData("BtnLoginFacebook", false)]
        public void J6_J7_SocialSignIn_CreatesTheBackendUserThenSignsTheSameOneIn(string button, bool google)
        {
            var email = NewEmail("social");
            var account = email + ",Gina,Green";
            // Exactly one device account is set, matching the button under test.
            StartNew(googleAccount: google ? account : null, facebookAccount: google ? null : account);
            Welcome();
            Do("tap " + button);
            Page<MenuPage>();
            See("GINA 500 points");
            var user = BackendUser(email);
            Assert.Equal("Green", (string)user["lastName"]);
            // Social users store the provider name, "google" or "facebook", in passwd instead of a
            // password.
            Assert.Equal(google ? "google" : "facebook", (string)user["passwd"]);

            // the existing backend user is signed in the next time (its name, not the device account's)
            user["firstName"] = "Georgina";
            OrderingTests.Api("POST", "user", new JObject { ["user"] = user }.ToString());
            Do("tap Sign out");
            Welcome();
            Do("tap " + button);
            See("GEORGINA 500 points");
        }

        [Fact]
        public void SocialSignIn_WithNoAccountOnTheDevice_Alerts()
        {
            StartNew();
            Welcome();
            Do("tap BtnLoginGoogle");
            // With no device accounts, both buttons only alert and the app stays on WelcomePage.
            Alert("There is no Google account on this device.");
            Do("tap BtnLoginFacebook");
            Alert("There is no Facebook account on this device.");
            Page<WelcomePage>();
        }

        [Fact]
        public void J9_SideMenu_EachItemOpensItsPageWithTheUser()
        {
            // Every menu item is tapped in turn from the page the previous one opened. Profile and
            // Contact us both have to show the signed-in email.
            var email = SignedInWithGoogle("menu");
            Do("tap Profile");
            Page<ProfilePage>();
            See(email);
            Do("tap My orders");
            Page<MyOrdersPage>();
            Do("tap Locations");
            Page<LocationsPage>();
            See("LocationListView");
            Do("tap Wait list");
            Page<TabWaitList>();
            Do("tap About us");
            Page<AboutUsPage>();
            Do("tap Contact us");
            Page<ContactUsPage>();
            See(email);
            Do("tap Menu");
            Page<MenuPage>();
            See("GINA 500 points");
        }

        [Fact]
        public void J29_SignOut_BackToWelcomeAndNoAutomaticSignInAfterRestart()
        {
            StartNew();
            var email = NewEmail("out");
            Register(email, "secret1");
            SignIn(email, "secret1", remember: true);
            Page<MenuPage>();
            See("BOB 500 points");
            Do("tap Sign out");
            Welcome();
            // Result blocks until the secure storage read finishes; null means no saved password
            // remains.
            Assert.Null(Xamarin.Essentials.SecureStorage.GetAsync("loginPass").Result);

            Restart();
            Welcome();
            // The main page is read on the UI thread through TextScreen.OnUi. IsNotType checks the
            // exact type, so a MenuDetailPage here would mean an automatic sign-in happened.
            Assert.IsNotType<MenuDetailPage>(TextScreen.OnUi(() => Application.Current.MainPage));
        }
    }
}
