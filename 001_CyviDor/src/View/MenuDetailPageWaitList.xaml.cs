/*
 * Hosts the wait-list screens in a master-detail shell. The constructor broadcasts the wait list
 * and its user through MessagingCenter and starts an empty order for that user; any order later
 * published by a MenuPage replaces it. Choosing a master menu entry builds its detail page by
 * reflection, passing the user or the current order depending on the entry's type.
 */
using cyviDor.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    public class MenuDetailPageMasterMenuItem
    {
        public MenuDetailPageMasterMenuItem()
        {
            TargetType = typeof(MenuDetailPageMasterMenuItem);
        }
        public int Id { get; set; }
        public string Title { get; set; }

        public Type TargetType { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuDetailPageWaitList : MasterDetailPage
    {
        User user;
        WaitList waitList;
        Order _order;
        Order order
        {
            set
            {
                // Equal values return early, so no change notification fires for them.
                if (object.Equals(_order, value))
                    return;
                _order = value;
                OnPropertyChanged("order");
            }
            get
            {
                return _order;
            }
        }
        public MenuDetailPageWaitList(WaitList waitlist)
        {
            InitializeComponent();
            waitList = waitlist;
            user = waitList.User;
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            MessagingCenter.Send(this, "WaitList", waitList);
            MessagingCenter.Send(this, "User", user);
            order = new Order();
            order.User = user;

            // Pages opened after this message receive the newest order rather than the one built
            // above.
            MessagingCenter.Subscribe<MenuPage, Order>(this, "Order", async (sender, arg) =>
            {
                this.order = arg;

            });
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuDetailPageMasterMenuItem;
            // Clearing the selection at the end of this handler raises it again with null, which
            // stops here.
            if (item == null)
                return;
            Page page;
            if (item.TargetType == typeof(MyOrdersPage) || item.TargetType == typeof(ProfilePage) || item.TargetType == typeof(ContactUsPage) || item.TargetType == typeof(TabWaitList))
            {
                // Activator matches constructors by argument, so each of these page types needs a
                // constructor taking a User.
                page = (Page)Activator.CreateInstance(item.TargetType, user);
            }
            else if (item.TargetType == typeof(MenuPage) || item.TargetType == typeof(LocationsPage))
            {
                page = (Page)Activator.CreateInstance(item.TargetType, order);
            }
            else
            {
                page = (Page)Activator.CreateInstance(item.TargetType);
            }

            page.Title = item.Title;
            Detail = new NavigationPage(page);
            IsPresented = false;
            // Resetting the selection lets the same entry be chosen again.
            MasterPage.ListView.SelectedItem = null;
        }

    }
}
