/*
 * Builds the side menu of a master-detail page: each time the page appears it loads a client
 * config asynchronously, then binds a nested view model that lists menu entries, each pairing an
 * id and a localized title with the page type to open. The wait-list entry is added only when a
 * config comes back, the wait list is enabled for it, and the stored "IsLoggedGuess" flag is not
 * true. The image button opens a fixed web address through the platform launcher.
 */
using cyviDor.Model;
using cyviDor.Resources;
using cyviDor.Util;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuDetailPageMaster : ContentPage
    {
        /// <summary>
        /// Public so the hosting page can reach the menu list; it is set in the constructor and
        /// again in OnAppearing.
        /// </summary>
        public ListView ListView;

        Config config;
        /// <summary>
        /// Runs on each appearance, so the view model and its items are rebuilt every time the page
        /// shows; the binding is only set once the awaited config call finishes.
        /// </summary>
        protected async override void OnAppearing()
        {
            config = await new Controller.ConfigController().GetConfigClientAsync();
            BindingContext = new MenuDetailPageMasterViewModel(config);
            ListView = MenuItemsListView;
        }
        public MenuDetailPageMaster()
        {
            InitializeComponent();
            ListView = MenuItemsListView;
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            // The Uri constructor throws if the constant is not a well-formed absolute address.
            await Launcher.OpenAsync(new Uri(UtilConstants.OXESURL));
        }

        class MenuDetailPageMasterViewModel : INotifyPropertyChanged
        {
            ObservableCollection<MenuDetailPageMasterMenuItem> menuItems;
            public ObservableCollection<MenuDetailPageMasterMenuItem> MenuItems
            {
                get { return menuItems; }
                set
                {
                    // Static object.Equals compares these collections by reference, so reassigning
                    // the same instance raises no change notification.
                    if (Equals(MenuItems, value))
                        return;
                    menuItems = value;
                    OnPropertyChanged();
                }
            }

            public MenuDetailPageMasterViewModel(Config config)
            {
                Controller.WaitListController wl = new Controller.WaitListController();
                // Ids 1 to 4 come first, then optional 5, then 6 to 8; without the wait list the
                // menu has seven entries and id 5 is absent.
                MenuItems = new ObservableCollection<MenuDetailPageMasterMenuItem>(new[]
                {
                    new MenuDetailPageMasterMenuItem { Id = 1, Title = AppResources.LbMenu, TargetType = typeof(MenuPage) },
                    new MenuDetailPageMasterMenuItem { Id = 2, Title = AppResources.LbMyOrders, TargetType = typeof(MyOrdersPage) },
                    new MenuDetailPageMasterMenuItem { Id = 3, Title = AppResources.LbProfile, TargetType = typeof(ProfilePage) },
                    new MenuDetailPageMasterMenuItem { Id = 4, Title = AppResources.LbLocations, TargetType = typeof(LocationsPage) },
                });
                if (config != null && wl.waitListEnabled(config))
                {
                    // A missing key counts as false, so the wait list is shown unless the flag was
                    // stored as true.
                    bool isLoggedGuess = Application.Current.Properties.ContainsKey("IsLoggedGuess") ?
                        Convert.ToBoolean(Application.Current.Properties["IsLoggedGuess"]) : false;
                    if (!isLoggedGuess)
                    {
                        MenuItems.Add(new MenuDetailPageMasterMenuItem { Id = 5, Title = AppResources.LbWaitList, TargetType = typeof(TabWaitList) });
                    }
                }
                MenuItems.Add(new MenuDetailPageMasterMenuItem { Id = 6, Title = AppResources.LbAboutUs, TargetType = typeof(AboutUsPage) });
                MenuItems.Add(new MenuDetailPageMasterMenuItem { Id = 7, Title = AppResources.LbContactUs, TargetType = typeof(ContactUsPage) });
                MenuItems.Add(new MenuDetailPageMasterMenuItem { Id = 8, Title = AppResources.LbSignOut, TargetType = typeof(SignOutPage) }); 
            }

            #region INotifyPropertyChanged Implementation
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName supplies "MenuItems" when called from that property's setter.
            /// </summary>
            void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged == null)
                    return;

                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
        }
    }
}
