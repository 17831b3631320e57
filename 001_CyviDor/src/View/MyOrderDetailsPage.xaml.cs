/*
 * Code-behind for a XAML-compiled ContentView whose constructor builds the controls declared in
 * its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOrderDetailsPage : ContentView
    {
        public MyOrderDetailsPage()
        {
            InitializeComponent();
        }
    }
}
