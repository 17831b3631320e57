/*
 * Shows alert dialogs when the page's sign-up or search handlers run, echoing the search box text.
 */
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;

namespace cyviDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {

            // Creates the XAML-declared controls; inputSearch stays null until this runs.
            InitializeComponent();
        }

        // SignUp button -> announces upcoming registration
        void OnSignUpClicked(object sender, EventArgs e)
        {
            DisplayAlert("Succes", "you will register soon", "OK");
        }

        void OnSearchClicked(object sender, EventArgs e)
        {
            // Empty or null text leaves only the prefix.
            DisplayAlert("Succes", "Searching => " + inputSearch.Text, "OK");
        }
    }
}
