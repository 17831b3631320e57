/*
 * Drives the profile and change-password screens as a signed-in user and checks the stored user
 * and what the app shows afterwards. The profile test saves a change of language and then restarts
 * on the same phone to show that the choice is kept. The password test checks that each bad input
 * only alerts and that the old password stops working once the change succeeds.
 */
using cyviDor.Resources;
using cyviDor.View;
using Xunit;
using static cyviDor.Tests.AccountTests;
using static cyviDor.Tests.Phone;

namespace cyviDor.Tests
{
    // J24 profile (and J1's second start in the stored language), J25 change password.
    public class ProfileTests
    {
        [Fact]
        public void J24_Profile_InvalidEditThenSavedThenSpanishFromThenOnAndAtTheNextStart()
        {
            var email = SignedInWithGoogle("prof");
            Do("tap Profile");
            Page<ProfilePage>();
            // The profile shows the welcome points.
            See("= \"500\"");
            Do("type lastName Gr");
            Do("tap BSave");
            // A two-letter last name fails the length validation before anything is saved.
            Alert("'Last Name' must be between 3 and 20 characters");
            Do("type lastName Greenwood");
            Do("type phone 3109876543");
            // Picker index 1 is the Spanish choice, as the Spanish texts later in the test show.
            Do("pick PkLanguages 1");
            Do("tap BSave");
            Alert("User updated", "Aceptar");
            var user = BackendUser(email);
            Assert.Equal("Greenwood", (string)user["lastName"]);
            Assert.Equal("3109876543", (string)user["phone"]);
            Page<MenuPage>();
            See("Carrito");
            See("Cerrar sesión");

            // the next start is in Spanish: signed out, the welcome page in Spanish; a validator message in Spanish
            Do("tap Cerrar sesión");
            // Restart keeps the data folder, so the stored language survives while the session was
            // ended.
            Restart();
            Page<WelcomePage>();
            See("Continuar como invitado");
            Do("tap createAccount");
            Do("type firstName Al");
            Do("tap BtnRegister");
            // The register page's validator message also comes in Spanish.
            Alert("entre 3 y 20", "Aceptar");
        }

        [Fact]
        public void J25_ChangePassword_MismatchAndWrongOldAlertThenOnlyTheNewOneSignsIn()
        {
            StartNew();
            var email = NewEmail("pass");
            Register(email, "secret1");
            SignIn(email, "secret1");
            See("BOB 500 points");
            Do("tap Profile");
            Page<ProfilePage>();
            Do("tap BChangePassword");
            Page<ChangePasswordPage>();
            See(email);
            Do("type oldPassword secret1");
            Do("type newPassword newpass1");
            Do("type confirmPassword newpass2");
            Do("tap BChangePassword");
            // New and confirmation passwords differ, so it fails before the old password is
            // checked.
            Alert(AppResources.MessageChangePasswordError);
            Do("type oldPassword wrong99");
            Do("type confirmPassword newpass1");
            Do("tap BChangePassword");
            // The old password is wrong while the new ones match.
            Alert("password is invalid");
            Do("type oldPassword secret1");
            Do("tap BChangePassword");
            Alert(AppResources.MessageChangePasswordConfirm);

            // After the change the old password no longer signs in and the new one does.
            SignIn(email, "secret1");
            Alert("password is invalid");
            SignIn(email, "newpass1");
            Page<MenuPage>();
            See("BOB 500 points");
        }
    }
}
