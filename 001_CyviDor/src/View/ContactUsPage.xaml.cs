/*
 * Lets a user send a contact message by email from a form with sender address, subject and text.
 * Either constructor seeds the sender field from a User, directly or later through a "User"
 * message from LoginPage. On click, the handler checks the address format and that a subject or
 * text is present, then loads the app config for the client name. It sends over SMTP with the
 * sender copied and shows an alert with success or the exception message.
 */
using cyviDor.Controller;
using cyviDor.Model;
using cyviDor.Util;
using Plugin.LatestVersion.Abstractions;
using System;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static cyviDor.Util.UtilConstants;
using static cyviDor.Util.UtilMessages;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsPage : ContentPage
    {
        User user;

        public ContactUsPage()
        {
            InitializeComponent();
            user = new User();

            // Each later "User" message from LoginPage replaces the stored user and overwrites
            // whatever is typed in the sender field.
            MessagingCenter.Subscribe<LoginPage, User>(this, "User", async (sender, arg) =>
            {
                user = arg;
                emailContact.Text = user.Email;
            });            
            if (user.Email != null)
                emailContact.Text = user.Email;
        }

        public ContactUsPage(User user)
        {
            InitializeComponent();
            // With a null user, or one without an email, the field is not set and the sender box
            // stays empty.
            if (user != null && user.Email != null)
            {
                this.user = user;
                emailContact.Text = user.Email;
            }

        }

        private async void SendEmail_Clicked(object sender, EventArgs e)
        {
            if(this.emailContact.Text != null &&  Regex.IsMatch(this.emailContact.Text, @"^([a-zA-Z0-9_\-\.]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,5})$"))
            {
                // Only an empty subject together with empty text is rejected, so a subject with no
                // text, or text with no subject, is sent.
                if (string.IsNullOrEmpty(this.emailSubject.Text) && string.IsNullOrEmpty(this.emailText.Text))
                {
                    await DisplayAlert(cyviDor.Resources.AppResources.MessageInvalid, cyviDor.Resources.AppResources.MessageValidationSubjectEmail, cyviDor.Resources.AppResources.MessageOK);
                }
                else
                {
                    try
                    {
                        ConfigController config = new ConfigController();
                        // A failure here or while sending goes to the catch below, and its message
                        // is shown to the user.
                        Config c = await config.GetConfigAsync();
                        using MailMessage mail = new MailMessage();
                        using SmtpClient SmtpServer = new SmtpClient(UtilConstants.EMAIL_SMTP);
                        mail.From = new MailAddress(this.emailContact.Text);
                        mail.To.Add(UtilConstants.EMAIL_COMPANY);
                        // Copying the sender means they receive their own message.
                        mail.CC.Add (new MailAddress (this.emailContact.Text));
                        // The client name and the subject are joined with no separator, so "X" and
                        // "Help" give "XHelp".
                        mail.Subject = c.Client.Name + this.emailSubject.Text;
                        mail.Body = this.emailText.Text;

                        // Port 587 with EnableSsl starts TLS on the plain connection before
                        // authenticating.
                        SmtpServer.Port = 587;
                        SmtpServer.Host = UtilConstants.EMAIL_SMTP;
                        SmtpServer.EnableSsl = true;
                        SmtpServer.UseDefaultCredentials = false;
                        SmtpServer.Credentials = new NetworkCredential(UtilConstants.EMAIL_COMPANY, UtilConstants.EMAIL_PASSWORD_COMPANY);
                        SmtpServer.Send(mail);
                        await DisplayAlert(cyviDor.Resources.AppResources.MessageSuccess, cyviDor.Resources.AppResources.MessageConfirmationContacUs, cyviDor.Resources.AppResources.MessageOK);

                        // The fields are cleared only after a successful send, so after a failure
                        // the typed text stays for another try.
                        this.emailSubject.Text = "";
                        this.emailText.Text = "";
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(cyviDor.Resources.AppResources.MessageFailed, ex.Message, cyviDor.Resources.AppResources.MessageOK);

                    }


                }

               

            }
            else
            {
                await DisplayAlert(cyviDor.Resources.AppResources.MessageInvalid, cyviDor.Resources.AppResources.MessageValidationEmail, cyviDor.Resources.AppResources.MessageOK);

            }
            
        }

    }
}
