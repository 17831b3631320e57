/*
 * Hosts the app's side menu and swaps the detail area for whichever page the user picks. It keeps
 * the current user and order, which each constructor fills in a different way. The parameterless
 * and user constructors replace the order whenever a MenuPage sends an "Order" message. Menu picks
 * then pass the user or the order into the new page, depending on its type.
 */
using cyviDor.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuDetailPage : MasterDetailPage
    {
        private User currentUser;
        private Order currentOrder;
        private WaitList currentWaitList;
        private User user
        {
            get => currentUser;
            set
            {
                // An equal value returns early, so no change notification fires; the names raised
                // match these private property names.
                if (Equals(currentUser, value))
                    return;
                else
                    currentUser = value;
                OnPropertyChanged("user");
            }

        }
        private Order order
        {
            get => currentOrder;
            set
            {
                if (Equals(currentOrder, value))
                    return;
                else
                    currentOrder = value;
                OnPropertyChanged("order");
            }
        }

        private WaitList waitlist 
        {
            get => currentWaitList;
            set
            {
                if (Equals(currentWaitList, value))
                    return;
                else
                    currentWaitList = value;
                OnPropertyChanged("waitlist");
            }
    }
       
        public MenuDetailPage()
        {
            InitializeComponent();
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            order = new Order();
            // Each Order message from a MenuPage replaces the held order, so later MenuPage or
            // LocationsPage picks get the latest one.
            MessagingCenter.Subscribe<MenuPage, Order>(this, "Order", async (sender, arg) =>
            {
                order = arg;
            });

        }
        public MenuDetailPage(User _user)
        {
            InitializeComponent();
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            // A user with no rewards gets UserRewards(0, true, 0) first, so pages built from this
            // user see non-null Rewards.
            if (_user.Rewards == null)
                _user.Rewards = new UserRewards(0, true, 0);
            user = _user;
            order = new Order();
            MessagingCenter.Subscribe<MenuPage, Order>(this, "Order", async (sender, arg) =>
            {
                order = arg;
            });
            order.User = _user;
        }
        public MenuDetailPage(Order order)
        {
            // The order's User must be non-null, since its Rewards are read below. This
            // constructor does not subscribe to Order messages; it broadcasts the given order
            // instead.
            this.order = order;
            InitializeComponent();
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            if (this.order.User.Rewards == null)
                this.order.User.Rewards = new UserRewards(0, true, 0);
            user = this.order.User;
            MessagingCenter.Send<MenuDetailPage,Order>(this, "Order", this.order);
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuDetailPageMasterMenuItem;
            if (item == null)
                return;
            // These four page types get the user, MenuPage and LocationsPage get the order, and
            // all other types are built with no arguments. Each target needs a public constructor
            // of that shape, or CreateInstance throws.
            if (item.TargetType == typeof(MyOrdersPage) || item.TargetType == typeof(ProfilePage) || item.TargetType == typeof(ContactUsPage) || item.TargetType == typeof(TabWaitList))
            {
                var page = (Page)Activator.CreateInstance(item.TargetType, user);
                page.Title = item.Title;
                Detail = new NavigationPage(page);
                IsPresented = false;
                // Clearing the selection lets the same item be picked again; the resulting null
                // selection re-enters this handler and returns at the null check.
                MasterPage.ListView.SelectedItem = null;
            }
            else if(item.TargetType == typeof(MenuPage) || item.TargetType == typeof(LocationsPage)){
                var page = (Page)Activator.CreateInstance(item.TargetType, order);
                page.Title = item.Title;
                Detail = new NavigationPage(page);
                IsPresented = false;
                MasterPage.ListView.SelectedItem = null;
            }
            else
            {
                var page = (Page)Activator.CreateInstance(item.TargetType);
                page.Title = item.Title;
                Detail = new NavigationPage(page);
                IsPresented = false;
                MasterPage.ListView.SelectedItem = null;
            }
        }
    }
}
