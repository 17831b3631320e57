/*
 * A detail page that only loads its XAML layout and has no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuDetailPageDetail : ContentPage
    {
        public MenuDetailPageDetail()
        {
            InitializeComponent();
        }
    }
}
