/*
 * Runs the menu screen where a customer builds an order. The menu is loaded once per successful
 * appearance through MenuController and grouped into expandable categories. Tapping an item opens
 * MenuItemPage, then waits on a TaskCompletionSource for the resulting OrderItem before adding it
 * to the shared order field. That order is also replaced from outside by MessagingCenter messages,
 * by the CheckOutPage result and by the reorder path, which reprices it against the fresh menu.
 * OnAppearing must fetch config and locations before validate_service and showPointsUser read
 * them, and the toolbar shows the cart count and total after each change.
 */
using cyviDor.Resources;
using cyviDor.Controller;
using cyviDor.Model;
using Plugin.LatestVersion;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Menu = cyviDor.Model.Menu;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        #region private methods and variabled
        /// <summary>
        /// Flat menu as returned by the server; refreshData fills it and recalculate matches cart
        /// items against it by name.
        /// </summary>
        private List<Menu> menu = new List<Menu>();

        private ObservableCollection<Menu> listaMenu;
        private ObservableCollection<Menu> ListaMenu
        {
            get { return listaMenu; }
            set
            {
                if (object.Equals(ListaMenu, value)) return;
                listaMenu = value;
                OnPropertyChanged("ListaMenu");
            }
        }

        private ObservableCollection<CategoryMenu> categoryList;
        /// <summary>
        /// Display copy built by updateList, in which collapsed categories keep their header but
        /// get no items.
        /// </summary>
        private ObservableCollection<CategoryMenu> CategoryList
        {
            get { return categoryList; }
            set
            {
                if (object.Equals(CategoryList, value)) return;
                categoryList = value;
                OnPropertyChanged("CategoryList");
            }
        }

        private ObservableCollection<CategoryMenu> categoryListAll;
        /// <summary>
        /// Full grouped menu built by refreshData, in the same order as the category button list;
        /// HeaderSelectedCommand and BtnCateg_Clicked rely on that order matching the current
        /// ItemsSource.
        /// </summary>
        private ObservableCollection<CategoryMenu> CategoryListAll
        {
            get { return categoryListAll; }
            set
            {
                if (object.Equals(CategoryListAll, value)) return;
                categoryListAll = value;
                OnPropertyChanged("CategoryListAll");
            }
        }

        private Order orderValue;
        /// <summary>
        /// The cart being built; besides taps, it is replaced by the "Order" message from
        /// MenuDetailPage and by the CheckOutPage result.
        /// </summary>
        private Order order
        {
            get { return orderValue; }
            set
            {
                if (object.Equals(orderValue, value)) return;
                orderValue = value;
                OnPropertyChanged("order");
            }
        }

        private Order orderUserLast;
        /// <summary>
        /// Newest order of the user dated today, shown in the status frame and passed to the order
        /// popup.
        /// </summary>
        private Order OrderUserLast
        {
            get { return orderUserLast; }
            set
            {
                if (object.Equals(OrderUserLast, value)) return;
                orderUserLast = value;
                OnPropertyChanged("OrderUserLast");
            }
        }


        /// <summary>
        /// Fetched again on every appearance; LoadLocations and checkout overwrite orderEnabled and
        /// orderTime with the selected location's values.
        /// </summary>
        private Config config;
        public Config configClient;

        /// <summary>
        /// Set after the first menu load so later appearances skip reloading; both catch blocks
        /// reset it so the next appearance loads again.
        /// </summary>
        private bool hasLoaded;
        /// <summary>
        /// Set by the "Order" message and never cleared here, so recalculate runs on every later
        /// appearance.
        /// </summary>
        private bool reorder;

        #endregion

        public MenuPage()
        {
            InitializeComponent();

            // The order field has no initializer, so this branch always runs for this constructor.
            // Four sender types publish "User", and each one only replaces order.User.
            if (order == null)
            {
                order = new Order();
                MessagingCenter.Subscribe<LoginPage, User>(this, "User", async (sender, arg) =>
                {
                    order.User = arg;
                });

                MessagingCenter.Subscribe<WelcomePage, User>(this, "User", async (sender, arg) =>
                {
                    order.User = arg;
                });

                MessagingCenter.Subscribe<TabWaitList, User>(this, "User", async (sender, arg) =>
                {
                    order.User = arg;
                });

                MessagingCenter.Subscribe<ProfilePage, User>(this, "User", async (sender, arg) =>
                {
                    order.User = arg;
                });

                // A whole order from MenuDetailPage replaces the cart, and its prices are rebuilt
                // later by recalculate in OnAppearing.
                MessagingCenter.Subscribe<MenuDetailPage, Order>(this, "Order", async (sender, arg) =>
                {
                    order = arg;
                    reorder = true;
                });
            }

            hasLoaded = false;
        }

        /// <summary>
        /// Registers no MessagingCenter subscriptions; updateTitle reads order.OrderItems and
        /// order.Total.Value, so the passed order must be non-null with a Total value.
        /// </summary>
        public MenuPage(Order order)
        {
            this.order = order;
            InitializeComponent();

            updateTitle();
            hasLoaded = false;
        }


        #region private methods
        private async Task refreshData()
        {
            // Categories appear in the order of their lowest-ordered item: items Drinks(3),
            // Mains(1), Drinks(2) sort to Mains, Drinks, Drinks and give Mains then Drinks. Items
            // inside each group are also sorted by Order, and every group starts expanded.
            var menuController = new MenuController();
            menu = await menuController.GetMenuAsync();
            CategoryListAll = new ObservableCollection<CategoryMenu>();

            List<string> catList = new List<string>();
            catList.AddRange(menu.OrderBy(c => c.Order).Select(c => c.Category).Distinct());
            
            foreach(string cat in catList)
            {
                var categoryMenu = new CategoryMenu(cat, true);
                foreach (Menu i in menu.FindAll(item => item.Category == cat).OrderBy(item => item.Order))
                {
                    categoryMenu.Add(i);
                }
                CategoryListAll.Add(categoryMenu);
            }

            // Replaces any collapsed view built by updateList with the full groups.
            MenuListView.ItemsSource = CategoryListAll;
            CategoryCollectionView.ItemsSource = catList;
        }

        /// <summary>
        /// Adds only ingredients that are in use and cost more than zero: used 0.5, unused 1.0 and
        /// used 0 give 0.5.
        /// </summary>
        private double calcTotalAddons(OrderItem m)
        {
            double totalAddons = 0;
            foreach(Ingredients i in m.Ingredients)
            {
                if(i.Use && i.AdditionalPrice > 0)
                {
                    totalAddons += i.AdditionalPrice;
                }
            }
            return totalAddons;
        }

        /// <summary>
        /// funcion que recalcula el precio final de una orden. Esto sucede cuando la orden existe y la funcion re-orden es activa
        /// ya que pueden haber cambios en el precio, ya sea totales o adicionales de los items
        /// </summary>
        private void recalculate()
        {
            // Rebuilds the cart against the current menu, matching names with case and surrounding
            // spaces ignored and taking the first match. Items with no match are dropped from the
            // order. The base price comes from the menu, but add-on prices come from the old
            // item's ingredients. Example: price 8, add-ons 1.5, quantity 2 gives a TotalItem of
            // 19.
            Order tempOrder = new Order();
            List<Menu> tempMenu = new List<Menu>();

            foreach (OrderItem orderItem in order.OrderItems)
            {
                tempMenu = menu.FindAll(item => item.Name.Trim().ToUpper() == orderItem.Name.Trim().ToUpper());
                if (tempMenu.Count > 0)
                {
                    double price = tempMenu[0].Price;

                    OrderItem tempOrderItem = new OrderItem(tempMenu[0])
                    {
                        Quantity = orderItem.Quantity.Value,
                        Ingredients = orderItem.Ingredients
                    };
                    tempOrderItem.TotalAddons = calcTotalAddons(tempOrderItem);
                    tempOrderItem.TotalItem = (price + tempOrderItem.TotalAddons) * orderItem.Quantity.Value;
                    tempOrderItem.Instructions = orderItem.Instructions;
                    tempOrder.OrderItems.Add(tempOrderItem);
                    tempOrder.Total += tempOrderItem.TotalItem;
                }
            }
            // The order's items and total are replaced in place, so the order object and its user
            // and location stay the same.
            order.OrderItems = tempOrder.OrderItems;
            order.Total = tempOrder.Total;
        }

        protected override async void OnAppearing()
        {

            try
            {
                // The steps are ordered: config first, then LoadLocations overwrites its ordering
                // values, then validate_service and showPointsUser read them.
                config = await new ConfigController().GetConfigAsync();

                if (config.ConfigDelivery.deliveryEnabled)
                {
                    RBPickUp.IsVisible = true;
                    RBDelivery.IsVisible = true;
                    if (order.OrderType != null && order.OrderType.Equals("DELIVERY"))
                    {
                        // Setting IsChecked raises the CheckedChanged handlers, which call
                        // validate_service before locations load; the explicit call after
                        // LoadLocations then applies the location's values.
                        RBDelivery.IsChecked = true;
                    }
                    else
                    {
                        RBPickUp.IsChecked = true;
                    }
                }
                else
                {
                    RBPickUp.IsVisible = false;
                    RBDelivery.IsVisible = false;
                }

                await LoadLocations();
                validate_service();

                // order.User must be set by now, from a "User" message or a passed order.
                await LoadOrdersUser(order.User.Email);
                if (!hasLoaded)
                {
                    MenuListView.IsRefreshing = true;

                    await refreshData();

                    hasLoaded = true;
                }

                // Runs after refreshData so the name lookup uses the latest menu.
                if (reorder) recalculate();
                updateTitle();

            }
            catch (HttpRequestException)
            {
                // The menu is not retried during this appearance; only the stored password is used
                // to get a new token, and AuthToken is written only when it differs.
                hasLoaded = false;
                // a veces se todo el proceso de autenticacion en este punto, 
                // para prevenir la aplicacion se re-llama al metodo para re-autenticar en este punto
                string userPassword = await SecureStorage.GetAsync("loginPass");
                if (userPassword != null)
                {
                    var credentialToken = await DependencyService.Get<Interfaces.IAuth>().Reauthenticate(userPassword);
                    if (App.Current.Properties["AuthToken"].ToString() != credentialToken)
                        App.Current.Properties["AuthToken"] = credentialToken;
                }

            }
            catch (Exception e)
            {
                hasLoaded = false;
                await DisplayAlert(AppResources.MessageError, AppResources.MessageErrorSomething + "\n" + e.Message, AppResources.MessageOK);
            }

            // Runs after success or either catch, clearing the spinner and enabling all toolbar
            // items.
            MenuListView.IsRefreshing = false;
            enableDisableToolbar(true);           
        }

        private void validate_service()
        {      
            // Times show as a ten-minute window, so an orderTime of 20 reads "20 - 30" with the
            // minutes label. When ordering is enabled but neither button is checked, neither the
            // label nor OrderType changes here.
            if (config.orderEnabled)
            {
                if (RBPickUp.IsChecked)
                {
                    lblTime.Text = AppResources.LbPickupTime + " " + config.orderTime.ToString() + " - " + (config.orderTime + 10).ToString() + " " + AppResources.LbMinutes;
                    ToolbarItem_Checkout.IsEnabled = true;
                    order.OrderType = "PICKUP";
                }
                else if (RBDelivery.IsChecked)
                {
                    if (config.ConfigDelivery.deliveryActive)
                    {
                        lblTime.Text = AppResources.LbDeliveryTime + " " + config.ConfigDelivery.deliveryTime.ToString() + " - " + (config.ConfigDelivery.deliveryTime + 10).ToString() + " " + AppResources.LbMinutes;
                        ToolbarItem_Checkout.IsEnabled = true;
                        order.OrderType = "DELIVERY";
                    }
                    else
                    {
                        lblTime.Text = AppResources.LbDeliveryClose;
                        ToolbarItem_Checkout.IsEnabled = false;
                    }
                }
            }
            else
            {
                lblTime.Text = AppResources.LbTakeOutClose;
                ToolbarItem_Checkout.IsEnabled = false;
            }
            // Must follow the text assignments above because it appends to lblTime.
            showPointsUser();
        }

        private void showPointsUser()
        {
            // Guests are flagged by the optional "IsLoggedGuess" property; when the key is
            // missing, the user counts as not a guest.
            bool flagGuess = App.Current.Properties.ContainsKey("IsLoggedGuess") ? Convert.ToBoolean(App.Current.Properties["IsLoggedGuess"]) : false;

            if (!flagGuess && config.Rewards.RewardsEnabled && order.User.Rewards.Active)
            {
                // Shows redeemed plus remaining points, so 120 remaining and 30 redeemed show 150
                // after the uppercased first name.
                int puntos = order.User.Rewards.TotalPoints + order.User.Rewards.RedeemedPoints;
                lblTime.Text += " - " + (!string.IsNullOrEmpty(order.User.FirstName) ? order.User.FirstName.ToUpper() : "") + " " + puntos.ToString() + " " + AppResources.LbPoints;
            }
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            if (e.Item == null)
                return;

            var tcsOrderItem = new TaskCompletionSource<OrderItem>();

            // The page gets the copy returned by Clone, and everything after the await below runs
            // only once MenuItemPage sets the task's result.
            Menu itemData = e.Item as Menu;

            Menu itemDataClon = itemData.Clone(itemData);

            await Navigation.PushAsync(new MenuItemPage(itemDataClon, tcsOrderItem));

            // Wait until we get back our resulting OrderItem
            var orderItem = await tcsOrderItem.Task;

            // Total grows by the item's TotalItem, and the updated order is broadcast as "Order"
            // from this page.
            order.OrderItems.Add(orderItem);

            order.Total += orderItem.TotalItem;
            MessagingCenter.Send(this, "Order", order);

            updateTitle();

        }

        void enableDisableToolbar(bool enable)
        {
            // Checkout disables all three during its awaits so repeated taps cannot start a second
            // checkout.
            ToolbarItem_Checkout.IsEnabled = enable;
            ToolbarItem_CheckoutQuantity.IsEnabled = enable;
            ToolbarItem_CheckoutPrice.IsEnabled = enable;
        }

        async void ToolbarItem_Checkout_Clicked(object sender, EventArgs e)
        {

            enableDisableToolbar(false);
            if (order.Location != null)
            {
                // Reloads the chosen location by name so the open/closed check uses the server's
                // current orderEnabled value instead of the one cached on appearance.
                order.Location = await new ConfigController().GetConfigLocationAsync(order.Location.Name);

                config.orderEnabled = order.Location.orderEnabled;

                if (!config.orderEnabled)
                {
                    await DisplayAlert(AppResources.MessageAlert, AppResources.LbTakeOutClose, AppResources.MessageOK);
                    enableDisableToolbar(true);
                    return;
                }

                if (RBDelivery.IsChecked && !config.ConfigDelivery.deliveryActive)
                {
                    await DisplayAlert(AppResources.MessageAlert, AppResources.LbDeliveryClose, AppResources.MessageOK);
                    enableDisableToolbar(true);
                    return;
                }

                if (order.OrderItems.Count > 0)
                {
                    var tcsOrder = new TaskCompletionSource<Order>();

                    await Navigation.PushAsync(new CheckOutPage(order, tcsOrder));

                    // Wait until we get back our resulting Order
                    order = await tcsOrder.Task;
                    MessagingCenter.Send(this, "Order", order);

                    updateTitle();
                    Application.Current.MainPage = new MenuDetailPage(order);
                }
                else
                {
                    await DisplayAlert(AppResources.MessageAlert, AppResources.MessageCartEmpty, AppResources.MessageOK);
                };
            }
            else
            {
                // Without a location the user is sent to pick one, and the toolbar is re-enabled
                // afterwards.
                await DisplayAlert(AppResources.MessageAlert, AppResources.MessageLocationNotSelected, AppResources.MessageOK);
                await Navigation.PushAsync(new LocationsPage(order));
            }
            enableDisableToolbar(true);
        }

        void updateTitle()
        {
            // Two items totaling 25.5 show the cart label with "(2)" and 25.5 formatted with the
            // current culture's currency format.
            ToolbarItem_CheckoutQuantity.Text = AppResources.LbCart + "(" + order.OrderItems.Count.ToString() + ")";
            ToolbarItem_CheckoutPrice.Text = order.Total.Value.ToString("C");
        }

        async void MenuListView_Refreshing(object sender, EventArgs e)
        {
            // Pull-to-refresh reloads the menu and resets ItemsSource to the full groups, so every
            // category is expanded again.
            MenuListView.IsRefreshing = true;
            await refreshData();
            MenuListView.IsRefreshing = false;
        }

        public void HeaderSelectedCommand(object sender, EventArgs e)
        {
            // The index comes from the current ItemsSource and is then used on CategoryListAll;
            // this works because updateList copies the categories in the same order.
            int index = ((ObservableCollection<CategoryMenu>)MenuListView.ItemsSource).IndexOf((CategoryMenu)((ImageButton)sender).CommandParameter);
            CategoryListAll[index].Expanded = !CategoryListAll[index].Expanded;
            updateList();
        }

        private void updateList()
        {
            // Builds a new collection each time, with a new CategoryMenu per category that keeps
            // its Expanded flag and gets items only when expanded.
            CategoryList = new ObservableCollection<CategoryMenu>();
            foreach (CategoryMenu i in CategoryListAll)
            {
                var categoryMenu = new CategoryMenu(i.Category, i.Expanded);
                if (i.Expanded)
                {
                    foreach (Menu j in i.MenuItems)
                    {
                        categoryMenu.MenuItems.Add(j);
                    }
                }
                CategoryList.Add(categoryMenu);
            }
            MenuListView.ItemsSource = CategoryList;
        }

        private void BtnCateg_Clicked(object sender, EventArgs e)
        {
            var category = (string)((Button)sender).CommandParameter;
            // Finds the category's position by name in CategoryListAll, then uses that position in
            // whatever collection is currently displayed.
            var i = 0;
            foreach (var c in CategoryListAll)
            {
                if (c.Category == category) break;
                i++;
            }
            var group = ((ObservableCollection<CategoryMenu>)MenuListView.ItemsSource)[i];
            // A group with no items does not scroll.
            if (group.Count > 0) MenuListView.ScrollTo(group[0], ScrollToPosition.Start, false);
        }

        //llenar el locations no a nivel de App, solo en esta pantalla
        private async Task LoadLocations()
        {
            try
            {
                // Errors are caught below and shown as an alert, so OnAppearing continues to
                // validate_service.
                configClient = await new ConfigController().GetConfigClientAsync();

                if (order.Location != null)
                {
                    // Replaces the selected location with the fresh copy of the same name; if none
                    // matches, Find returns null and the next line throws into the catch.
                    order.Location = configClient.Client.Locations.Find(item => item.Name == order.Location.Name);
                    lblLocation.Text = AppResources.LbLocation + " " + order.Location.Name.ToUpper();
                    config.orderEnabled = order.Location.orderEnabled;
                    config.orderTime = order.Location.orderTime;
                }
                else
                {
                    // With several locations the label prompts for a choice. Otherwise the first
                    // location is selected automatically and the label is hidden, and an empty
                    // list throws into the catch.
                    if (configClient.Client.Locations.Count > 1)
                    {
                        lblLocation.Text = AppResources.LbPHLocation + " ...";
                    }
                    else
                    {
                        order.Location = configClient.Client.Locations[0];
                        lblLocation.Text = AppResources.LbLocation + " " + order.Location.Name.ToUpper();
                        lblLocation.IsVisible = false;
                        config.orderEnabled = order.Location.orderEnabled;
                        config.orderTime = order.Location.orderTime;
                    }
                }
            }
            catch(Exception e)
            {
                await DisplayAlert(AppResources.MessageError, AppResources.MessageError+":\n" + e.Message, AppResources.MessageOK);
            }
        }


        async void OnLocationSelect(object sender, EventArgs e)
        {
            // The page receives this same order instance.
            await Navigation.PushAsync(new LocationsPage(order));
        }

        void RBPickUp_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // validate_service then sets OrderType again from the checked button, except when
            // ordering is closed or delivery is inactive, where this value stays.
            order.OrderType = "PICKUP";
            validate_service();
        }

        void RBDelivery_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Same as the pickup handler, setting the delivery type before revalidating.
            order.OrderType = "DELIVERY";
            validate_service();
        }


        private void PopUpOrderDetail(object sender, EventArgs e)
        {
            // The popup push is not awaited and receives OrderUserLast, which is null until
            // ActivateOrderUser has run.
            PopupNavigation.Instance.PushAsync(new Popups.PopupOrder(OrderUserLast));
        }

        private async Task LoadOrdersUser(string userEmail)
        {
            // The status frame is hidden unless the newest order exists, is dated today and is
            // neither complete nor canceled.
            if (userEmail != null)
            {
                OrderController apiController = new OrderController();
                var orders = await apiController.GetOrdersByUserAsync(userEmail);
                if(orders.Count > 0)
                {
                    orders = orders.OrderByDescending(item => item.orderDate).ToList();
                    // A missing order date is treated as now, so such an order counts as today's.
                    if (orders[0].orderDate.GetValueOrDefault(DateTime.Now).Date == DateTime.Now.Date &&
                        orders[0].Status != Util.UtilConstants.ORDER_STATUS_COMPLETE &&  // if the order has been completed or cancelled it is not shown
                        orders[0].Status != Util.UtilConstants.ORDER_STATUS_CANCELED)
                    {
                        ActivateOrderUser(orders[0]);
                    }
                    else
                    {
                        FOrderStatus.IsVisible = false;
                    }
                }else
                {
                    FOrderStatus.IsVisible = false;
                }
            }
            else
            {
                FOrderStatus.IsVisible = false;
            }
        }

        private void ActivateOrderUser(Order orderUser)
        {
            OrderUserLast = orderUser;
            FOrderStatus.IsVisible = true;
            OrderUserLast.progress = CalculateProgressOrder(OrderUserLast.Status);
            // Shows only the last seven characters of the Id as a short reference, so the Id must
            // be at least seven characters long.
            LBOrderUserLastId.Text = AppResources.LbOrder + ": ... " + OrderUserLast.Id.Substring(OrderUserLast.Id.Length - 7, 7);
            ProgressOrder.IsVisible = true;
            ProgressOrder.Progress = OrderUserLast.progress;

        }

        private double CalculateProgressOrder(string state)
        {
            // Maps status to progress: placed 0.1, in progress 0.4, ready 0.8, delivering 0.9,
            // canceled or complete 1. An unknown status returns 0 and leaves the status label
            // unchanged.
            if (state == Util.UtilConstants.ORDER_STATUS_PLACED)
            {
                LBOrderUserLastStatus.Text = AppResources.StatusPlaced;
                return 0.1;
            } else if (state == Util.UtilConstants.ORDER_STATUS_INPROGRESS)
            {
                LBOrderUserLastStatus.Text = AppResources.StatusInprogress;
                return 0.4;
            } else if (state == Util.UtilConstants.ORDER_STATUS_READY)
            {
                LBOrderUserLastStatus.Text = AppResources.StatusReady;
                return 0.8;
            } else if (state == Util.UtilConstants.ORDER_STATUS_DELIVERING)
            {
                LBOrderUserLastStatus.Text = AppResources.StatusDelivering;
                return 0.9;
            } else if (state == Util.UtilConstants.ORDER_STATUS_CANCELED)
            {
                LBOrderUserLastStatus.Text = AppResources.StatusCanceled;
                return 1;
            } else if (state == Util.UtilConstants.ORDER_STATUS_COMPLETE)
            {
                LBOrderUserLastStatus.Text = AppResources.StatusCompleted;
                return 1;
            } else
            {
                return 0;
            }
        }
        #endregion
    }
}
