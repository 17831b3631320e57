/*
 * Shows the current user's orders in two groups, in progress and completed, and lets a past order
 * be cleared and reopened for reordering. The user comes from the constructor or from a "User"
 * message sent by LoginPage. Both page appearance and pull-to-refresh run refreshData, which
 * fetches orders by the user's email and sorts each group newest first. Each order gets a progress
 * fraction from its status before it is bound to OrdersListView. Reorder first checks the fetched
 * config, then resets the tapped order and makes it the app's main page inside MenuDetailPage.
 */
using cyviDor.Controller;
using cyviDor.Model;
using cyviDor.Resources;
using cyviDor.Services;
using cyviDor.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOrdersPage : ContentPage
    {
        /// <summary>
        /// Its Email decides whether refreshData loads anything; resetOrder also assigns it to the
        /// reordered order.
        /// </summary>
        public User user;
        private ObservableCollection<OrderState> _orderList;
        private ObservableCollection<OrderState> OrderList
        {
            get { return _orderList; }
            set
            {
                // Setting the same reference, or null over null, returns early and raises no
                // change notification.
                if (object.Equals(OrderList, value))
                {
                    return;
                }
                _orderList = value;
                OnPropertyChanged("OrderList");
            }
        }

        public MyOrdersPage()
        {
            InitializeComponent();
            user = new User();
            // Only the parameterless constructor listens; whenever LoginPage publishes "User", the
            // stored user is replaced.
            MessagingCenter.Subscribe(this, "User", async (LoginPage sender, User arg) => {
                user = arg;
            });
        }

        public MyOrdersPage(User _user)
        {
            InitializeComponent();
            user = _user;
        }

        protected override async void OnAppearing()
        {
            // The spinner is shown before the awaited load and hidden after it, whether or not
            // anything was loaded.
            OrdersListView.IsRefreshing = true;
            await refreshData();
            OrdersListView.IsRefreshing = false;
        }

        /// <summary>
        /// Maps a status to a progress fraction: placed is 0.1, in progress 0.4, ready or
        /// delivering 0.9, complete 1. Any other status, including "", stays 0.
        /// </summary>
        private double calcProgress(string state)
        {
            double percent = 0;
            if (state == UtilConstants.ORDER_STATUS_PLACED) percent = 0.1;
            else if (state == UtilConstants.ORDER_STATUS_INPROGRESS) percent = 0.4;
            else if (state == UtilConstants.ORDER_STATUS_READY || state == UtilConstants.ORDER_STATUS_DELIVERING) percent = 0.9;
            else if (state == UtilConstants.ORDER_STATUS_COMPLETE) percent = 1;
            return percent;
        }
        private async Task refreshData()
		{
            // With no user or an empty email, nothing is fetched and the list keeps its previous
            // items.
            if (user != null && !String.IsNullOrEmpty(user.Email))
            {
                OrderController orderController = new OrderController();
                List<Order> orders = await orderController.GetOrdersByUserAsync(user.Email);
                OrderList = new ObservableCollection<OrderState>();

                List<string> orderStates = new List<string>();
                orderStates.Add(AppResources.LbReorderInProgress);
                orderStates.Add(AppResources.LbReorderCompleted);

                OrderState orderInProgress = new OrderState(orderStates[0]);
                // The groups are split on the Complete flag, not on Status, so a status of
                // complete on an order not flagged complete still lands here.
                foreach (Order order in orders.FindAll(item => item.Complete == false).OrderByDescending(item => item.orderDate))
                {
                    order.progress = calcProgress(order.Status);
                    // In-progress orders get IsVisible false and completed ones true, so the two
                    // groups differ only in this flag and their heading.
                    order.IsVisible = false;
                    orderInProgress.Add(order);
                }
                OrderList.Add(orderInProgress);

                OrderState orderCompleted = new OrderState(orderStates[1]);
                foreach (Order order in orders.FindAll(item => item.Complete == true).OrderByDescending(item => item.orderDate))
                {
                    order.progress = calcProgress(order.Status);
                    order.IsVisible = true;
                    orderCompleted.Add(order);
                }
                OrderList.Add(orderCompleted);

                OrdersListView.ItemsSource = OrderList;
            }
        }

		private async void OrdersListView_Refreshing(object sender, EventArgs e)
		{
			OrdersListView.IsRefreshing = true;
			await refreshData();
			OrdersListView.IsRefreshing = false;
		}
        private async void Button_Reorder(object sender, EventArgs e)
        {
            ConfigController configController = new ConfigController();
            Config config = await configController.GetConfigAsync();

            // Reordering is blocked with an alert when the fetched config has ordering disabled.
            if (config.orderEnabled)
            {
                Order selectedOrder = (sender as Button).CommandParameter as Order;
                if (selectedOrder != null)
                {
                    // The order is changed in place, so the same object in the displayed list is
                    // also cleared until the next refresh.
                    selectedOrder = resetOrder(selectedOrder);
                    Application.Current.MainPage = new MenuDetailPage(selectedOrder);
                }
            }
            else
            {
                await DisplayAlert(AppResources.MessageAlert, AppResources.LbTakeOutClose, AppResources.MessageOK);
            }
        }
        /// <summary>
        /// Clears ids, money, status, date, rewards, payment and coupon, but leaves the other
        /// fields unchanged, and sets the page's user as owner.
        /// </summary>
        private Order resetOrder(Order order)
        {
            order.Id = "";
            order.Complete = false;
            order.Discount = 0;
            order.eta = 0;
            order.fee = 0;
            order.Total = 0;
            order.tax = 0;
            order.Status = "";
            order.User = user;
            order.orderDate = null;
            order.OrderRewards = new OrderRewards(0, UtilConstants.REWARDS_STATUS_NOT_APLICABLE, 0);
            order.ChargeResponse = new ChargeResponse();
            order.Prepaid = false;
            order.PaymentType = "";
            order.OrderDevice = "";
            order.Coupon = null;
            return order;
        }
    }
}
