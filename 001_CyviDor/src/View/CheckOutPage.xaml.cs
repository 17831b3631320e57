/*
 * Checkout screen that takes a prepared Order, shows its items and customer fields, and submits
 * it. The constructor copies the order into the form. OnAppearing loads the global Config and
 * overlays the location's payment and ordering settings, then calls calcTotal, so config must be
 * loaded before totals or checkout run. Button_CheckOut_Clicked validates the user and address,
 * optionally takes a card or PSE payment, settles rewards points and sends the order through
 * OrderController. On success it resolves the caller's TaskCompletionSource and pops the page. The
 * plus and minus buttons change item quantities and recompute the same shared order, tax and
 * totalItemsOrder state.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using cyviDor.Controller;
using cyviDor.Interfaces;
using cyviDor.Model;
using cyviDor.Resources;
using cyviDor.Services;
using cyviDor.Util;
using FluentValidation;
using FluentValidation.Results;
using Plugin.GoogleClient;
using Stripe;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckOutPage : ContentPage
    {
        ObservableCollection<OrderItem> _orderItemList;

        /// <summary>
        /// Setter skips equal values and raises OnPropertyChanged so XAML bindings see the change,
        /// since BindingContext is this page.
        /// </summary>
        ObservableCollection<OrderItem> orderItemList
        {
            get => _orderItemList;
            set
            {
                if (object.Equals(_orderItemList, value))
                    return;
                _orderItemList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only by the second constructor and stays null when no tcs is passed; on a successful
        /// order it receives an Order carrying just the User and Location.
        /// </summary>
        readonly TaskCompletionSource<Order> tcsOrder;
        Order _order;
        Order order
        {
            get => _order;
            set
            {
                if (object.Equals(_order, value))
                    return;
                _order = value;
                OnPropertyChanged();
            }
        }
        OrderController orderController;
        Config _config;
        Config config{
            get => _config;
            set
            {
                if (object.Equals(_config, value))
                    return;
                _config = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Tax from the last calcTotal run; the submit handler copies it into order.tax rather than
        /// recomputing it.
        /// </summary>
        double tax = 0;
        public IAuth auth;
        bool isLoggedGuess;
        /// <summary>
        /// Sum of item totals before discount, fees and tax, kept by calcTotal for the rewards
        /// points calculation.
        /// </summary>
        double totalItemsOrder = 0;
        public string CreditCard;
        /// <summary>
        /// Appended to the order instructions next to the transfer number when the payment type is
        /// "TF".
        /// </summary>
        public string PaymentsTransferName;

        public CheckOutPage()
        {
            InitializeComponent();
            LoadItemTemplates();
            auth = DependencyService.Get<IAuth>(DependencyFetchTarget.GlobalInstance);
        }

        public CheckOutPage(Order order, TaskCompletionSource<Order> tcs = null)
        {
            InitializeComponent();
            LoadItemTemplates();
            auth = DependencyService.Get<IAuth>(DependencyFetchTarget.GlobalInstance);
            // The list wraps order.OrderItems, so quantity edits from the plus and minus buttons
            // change the same OrderItem objects that calcTotal sums.
            orderItemList = new ObservableCollection<OrderItem>(order.OrderItems);
            OrderListView.ItemsSource = orderItemList;
            this.order = order;
            orderController = new OrderController();
            user.Text = this.order.User.Email;
            firstName.Text = this.order.User.FirstName;
            lastName.Text = this.order.User.LastName;
            phone.Text = this.order.User.Phone;
            LBLocation.Text = this.order.Location.Name.ToUpper();
            BindingContext = this;
            // tcs is optional; the submit handler resolves it only if one was given.
            tcsOrder = tcs;
        }

        protected override async void OnAppearing()
        {
            // OnAppearing fires again when the page returns from a pushed page such as PsePage
            // during a submit; skipping it then keeps config and totals from being reloaded
            // mid-checkout.
            if (activityIndicatorSubmit.IsRunning)
                return;
            activityIndicator.IsRunning = true;
            Button_CheckOut.IsEnabled = false;
            lblAddress.IsEnabled = false;
            config = await new ConfigController().GetConfigAsync();
            // The global config is overridden with the order location's tax, ordering switch,
            // preparation time and card setting, so later checks read location values.
            config.orderTax = order.Location.PaymentConfig.OrderTax;
            config.orderEnabled = order.Location.orderEnabled;
            config.orderTime = order.Location.orderTime;
            config.PayCreditCardEnabled = order.Location.PaymentConfig.PayCreditCardEnabled;
            // OrderType drives the radio buttons; any value other than "DELIVERY" selects pick-up.
            if (order.OrderType.Equals("DELIVERY"))
            {
                RBDelivery.IsChecked = true;
            }
            else
            {
                RBPickUp.IsChecked = true;
            }

            // calcTotal reads RBDelivery.IsChecked, so it must run after the radio button is set
            // above.
            calcTotal();
            ValidateFields();

            if (!string.IsNullOrEmpty(order.Delivery.Address.FormattedAddress))
            {
                lblAddress.Text = order.Delivery.Address.FormattedAddress + " " + AppResources.LbEdit;
            }

            activityIndicator.IsRunning = false;
            Button_CheckOut.IsEnabled = true;
            lblAddress.IsEnabled = true;

            TipsCollectionView.ItemsSource = config.ListTips;
            PaymentsTransferCollectionView.ItemsSource = order.Location.PaymentConfig.PaymentsTransfer;
        }

        async void Button_CheckOut_Clicked(System.Object sender, System.EventArgs e)
        {

            activityIndicatorSubmit.IsRunning = true;
            Button_CheckOut.IsEnabled = false;
            if (config.orderEnabled)
            {
                order.User.FirstName = firstName.Text;
                order.User.LastName = lastName.Text;
                order.User.Email = string.IsNullOrEmpty(user.Text) ? user.Text : user.Text.Trim();
                order.User.Phone = phone.Text;
                // Properties is a dictionary; if no "TokenPush" entry was stored, this indexer
                // throws before any validation runs.
                order.User.tokenPush = Application.Current.Properties["TokenPush"].ToString();
                order.User.IdNumber = IdNumber.Text;

                ValidationResult results = new UserValidator(config.IdNumberEnabled).Validate(order.User);
                Order newOrder = new Model.Order();

                if (results.IsValid)
                {
                    // For a guest who chose to register, the password check must pass here or an
                    // alert is shown and nothing is submitted.
                    if (isLoggedGuess && 
                        CBRegisterUser.IsChecked && 
                        ValidatePassword(EPassword.Text.Trim(), ECPassword.Text.Trim()))
                    {
                        await DisplayAlert(
                            AppResources.MessageError,
                            AppResources.MessageCheckoutPasswordNotMatch, 
                            AppResources.MessageOK);
                    }else{
                        // Pick-up orders use the location's orderTime; delivery orders replace it
                        // with the delivery time below.
                        var orderTime = config.orderTime;

                        if (order.OrderType.Equals("DELIVERY"))
                        {
                            results = new AddressValidator().Validate(order.Delivery.Address);
                            if (!results.IsValid)
                            {
                                await DisplayAlert(AppResources.MessageError,
                                                   AppResources.LbDeliverySelectAddress,
                                                   AppResources.MessageOK);
                                Button_CheckOut.IsEnabled = true;
                                activityIndicatorSubmit.IsRunning = false;
                                // With an invalid address the user is sent to DeliveryPage to pick
                                // one, and submission stops until they press checkout again.
                                var view = new DeliveryPage(order, config);
                                await Navigation.PushAsync(view);
                                return;
                            }

                            orderTime = config.ConfigDelivery.deliveryTime;
                        }

                        if (order.OrderType.Equals("PICKUP"))
                        {
                            // Pick-up orders drop any delivery fee and replace the delivery
                            // details with an empty Delivery before sending.
                            order.deliveryFee = 0;
                            order.Delivery = new Model.Delivery();
                        }

                        if(order.PaymentType != null && order.PaymentType.Equals("TF") && string.IsNullOrEmpty(PaymentsTransferNumber.Text))
                        {
                            await DisplayAlert(AppResources.MessageAlert, AppResources.LbPaymentTransferRequired, AppResources.MessageOK);
                            Button_CheckOut.IsEnabled = true;
                            activityIndicatorSubmit.IsRunning = false;
                            return;
                        }

                        // The confirmation text shows a time window from orderTime to orderTime +
                        // 10, e.g. 30 to 40; cancelling leaves the order unsent.
                        if (await DisplayAlert(AppResources.LbOrder, String.Format(AppResources.MessageConfirmOrder, orderTime, orderTime + 10, order.Location.Name.ToUpper()), AppResources.MessageContinue, AppResources.MessageCancel))
                        {
                            order.OrderInstructions = orderInstructions.Text;
                            order.Status = UtilConstants.ORDER_STATUS_PLACED;
                            order.tax = tax;
                            order.eta = orderTime;
                           
                            //Pagos electronicos
                            if (RBPayCC.IsChecked && config.PayCreditCardEnabled)
                            {
                                bool result = false;
                                // An empty provider or "STRIPE" uses the Stripe charge and "PAYU"
                                // uses PayU; any other provider leaves result false, so checkout
                                // stops below.
                                if(string.IsNullOrEmpty(order.Location.PaymentConfig.PaymentProvider) || order.Location.PaymentConfig.PaymentProvider.Equals("STRIPE")){
                                    result = await createChargeAsync((double)order.Total);
                                }else if(order.Location.PaymentConfig.PaymentProvider.Equals("PAYU")){
                                    result = await createChargePayu((double)order.Total);
                                }

                                if (!result)
                                {
                                    Button_CheckOut.IsEnabled = true;
                                    activityIndicatorSubmit.IsRunning = false;
                                    return;
                                }
                            }

                            if (RBPayPSE.IsChecked)
                            {
                                // PsePage resolves this source with a payment status string, and
                                // the handler waits on it after the push.
                                TaskCompletionSource<string> tcsResult = new TaskCompletionSource<string>();
                                await Navigation.PushAsync(new PsePage(order, tcsResult));
                                string paymentResult = await tcsResult.Task;
                                // Only REJECTED or FAILED stop checkout and clear the prepaid flag
                                // and charge response; any other status continues to order
                                // creation.
                                if (paymentResult.Equals(UtilConstantsPayu.REJECTED) || paymentResult.Equals(UtilConstantsPayu.FAILED))
                                {
                                    Button_CheckOut.IsEnabled = true;
                                    activityIndicatorSubmit.IsRunning = false;
                                    order.Prepaid = false;
                                    order.ChargeResponse = null;
                                    return;
                                }
                            }


                            //Validacion rewards
                            if (config.Rewards.RewardsEnabled && order.User.Rewards.Active)
                            {
                                // A redeem status adds this order's points to the user's redeemed
                                // total; otherwise points are earned from the item subtotal.
                                if (order.OrderRewards.Status != null &&
                                    order.OrderRewards.Status.Equals(UtilConstants.REWARDS_STATUS_REDEEM))
                                {
                                    order.User.Rewards.RedeemedPoints = order.User.Rewards.RedeemedPoints + order.OrderRewards.PointsOrder;
                                }
                                else
                                {
                                    // Points are (subtotal / DollarsConfig) * PointsConfig,
                                    // truncated: a 36.00 subtotal with DollarsConfig 10 and
                                    // PointsConfig 5 gives 3.6 * 5 = 18 points.
                                    double? dollarConfig = totalItemsOrder / config.Rewards.DollarsConfig;
                                    order.OrderRewards.PointsOrder = (int)(dollarConfig * config.Rewards.PointsConfig);
                                    order.OrderRewards.Status = UtilConstants.REWARDS_STATUS_PLACED;
                                }

                            }
                            else
                            {
                                // When rewards are off for the app or for the user, the order
                                // carries zero points with a not-applicable status.
                                order.OrderRewards = new OrderRewards(0, UtilConstants.REWARDS_STATUS_NOT_APLICABLE, 0);
                            }

                            if (order.Location.PaymentConfig.PaymentValuesInfo)
                            {
                                // When the location asks for payment details, the payment type
                                // text is appended to the instructions; a change amount takes
                                // priority over the transfer name and number.
                                order.OrderInstructions = order.OrderInstructions + AppResources.LbPaymentInstructions + UtilPayment.PaymentTypeText(order.PaymentType);
                                if (PaymentChangeValue != null && !string.IsNullOrEmpty(PaymentChangeValue.Text))
                                {
                                    order.OrderInstructions += AppResources.LbPaymentChange + PaymentChangeValue.Text;
                                }else if(order.PaymentType!= null && order.PaymentType.Equals("TF")) //Transferencia
                                {
                                    order.OrderInstructions += " " + PaymentsTransferName + "-" + PaymentsTransferNumber.Text;
                                }
                            }

                            // Records the platform name in upper case, e.g. "ANDROID" or "IOS".
                            order.OrderDevice = DeviceInfo.Platform.ToString().ToUpper();

                            newOrder = await orderController.CreateOrder(order);

                            DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("Order");
                            // Success is judged only by the returned order having the placed
                            // status; a null result or other status goes to the error branch.
                            if (newOrder != null && newOrder.Status == UtilConstants.ORDER_STATUS_PLACED)
                            {
                                await DisplayAlert(AppResources.MessageOrderRegistered, AppResources.MessageOrderSuccess,
                                                   AppResources.MessageOK);

                                Order toGive = new Order();

                                // A guest who ticked registration gets an account with the entered
                                // password; a user who is not a guest is passed to
                                // UserController.CreateUser; a guest who did not register creates
                                // nothing.
                                if (isLoggedGuess && CBRegisterUser.IsChecked)
                                {
                                    order.User.Passwd = EPassword.Text;
                                    await CreateUser(order.User);
                                    toGive.User = order.User;
                                }
                                else if (!isLoggedGuess)
                                {
                                    UserController userController = new UserController();
                                    await userController.CreateUser(order.User);
                                    toGive.User = order.User;
                                }
                                toGive.Location = order.Location;
                                // SetResult can be called once per source; a second call throws
                                // InvalidOperationException.
                                tcsOrder?.SetResult(toGive);
                                cleanPaymentDetails();
                                await Navigation.PopAsync();
                            }
                            else
                            {
                                // Undoes the redeemed points added before the create call, so a
                                // failed order does not use up the user's points.
                                if (order.OrderRewards.Status == UtilConstants.REWARDS_STATUS_REDEEM)
                                    order.User.Rewards.RedeemedPoints = order.User.Rewards.RedeemedPoints - order.OrderRewards.PointsOrder;
                                await DisplayAlert(AppResources.MessageError, AppResources.MessageError, AppResources.MessageOK);
                            }
                        }
                    }
                }
                else
                {
                    // Only the first validation error is shown.
                    await DisplayAlert(AppResources.MessageError, results.Errors[0].ErrorMessage,
                                       AppResources.MessageOK);
                }
            }
            else
            {
                // Reached when the location has ordering turned off.
                await DisplayAlert(AppResources.MessageError, AppResources.LbTakeOutClose,
                                       AppResources.MessageOK);
            }

            // Every path that does not return early re-enables the button and stops the submit
            // indicator here.
            Button_CheckOut.IsEnabled = true;
            activityIndicatorSubmit.IsRunning = false;
        }

        /// <summary>
        /// Recomputes the order's money fields from the items and form in a fixed order: item
        /// totals, discount, delivery fee, tax, tip, app fee. Example: one item priced 10 with
        /// addons 2 and quantity 3 gives 36; a discount of 0 and a delivery fee of 4 that is not
        /// free give 40; tax rate 0.08 adds 3.2 for 43.2; a tip of "$2.00" gives 45.2 as
        /// RestaurantTotal; an app fee of 1 makes Total 46.2.
        /// </summary>
        void calcTotal()
        {
            double total = 0;

            foreach (var item in order.OrderItems)
            {
                item.TotalItem = (item.Price + item.TotalAddons) * item.Quantity;
                total += (double)item.TotalItem;
            }

            totalItemsOrder = total;

            order.SubTotal = totalItemsOrder;
            // Discount is added as stored, so it lowers the total only when it holds a negative
            // value.
            total = total + (double)order.Discount;
            lblDiscount.Text = ((double)order.Discount).ToString("C");

            if (RBDelivery.IsChecked)
            {
                lblDeliveryFee.Text = order.deliveryFee.ToString("C");

                // With free delivery the fee is shown and then shown again as a negative line, but
                // it is left out of the total.
                if (config.ConfigDelivery.DeliveryFree)
                {
                    lblFeeFree.Text = "-" + order.deliveryFee.ToString("C");
                }
                else
                {
                    total += order.deliveryFee;
                }
            }

            // Tax is charged on the discounted subtotal plus any paid delivery fee, but not on the
            // tip or app fee.
            tax = total * config.orderTax;
            total = total + tax;
            lblTax.Text = tax.ToString("C");
            
            // An empty box or a lone "$" counts as no tip; other text is parsed as currency in the
            // current culture and throws FormatException if it cannot be parsed.
            if (!TXTTIP.Text.Equals("") && !TXTTIP.Text.Equals("$"))
            {
                double tip = Double.Parse(TXTTIP.Text, NumberStyles.Currency);
                total += tip;
                order.Tip = tip;
            }
            else
            {
                order.Tip = 0;
            }

            // RestaurantTotal is taken before the app fee is added, so it includes the tip but not
            // the fee.
            order.RestaurantTotal = total;

            if (config.OrderFeeEnabled)
            {
                order.fee = config.orderFee;
            }
            else
            {
                order.fee = 0;
            }
            
            lblFee.Text = (order.fee).ToString("C");
            total += order.fee;
            
            order.Total = total;
            lblTotal.Text = ((double)order.Total).ToString("C");
            // The submit button text carries the formatted total.
            Button_CheckOut.Text = string.Format(AppResources.ButtonSubmitOrder, lblTotal.Text);
        }

        void BtnMinus_Clicked(System.Object sender, System.EventArgs e)
        {
            var orderItem = ((ImageButton)sender).CommandParameter as OrderItem;
            // Quantity never goes below 1 from this button; at 1 the press only clears the
            // indicator.
            if (orderItem.Quantity > 1)
            {
                activityIndicator.IsRunning = true;
                // Clearing ItemsSource and setting it again makes the list redraw rows with the
                // new quantity and TotalItem set by calcTotal.
                OrderListView.ItemsSource = null;
                orderItem.Quantity = orderItem.Quantity - 1;
                calcTotal();
                ValidateFields();
                OrderListView.ItemsSource = null;
                OrderListView.ItemsSource = orderItemList;
            }
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Unlike the minus button this has no upper limit; each press adds one and recomputes all
        /// totals.
        /// </summary>
        void BtnPlus_Clicked(System.Object sender, System.EventArgs e)
        {
            activityIndicator.IsRunning = true;
            var orderItem = ((ImageButton)sender).CommandParameter as OrderItem;
            OrderListView.ItemsSource = null;
            orderItem.Quantity = orderItem.Quantity + 1;
            calcTotal();
            ValidateFields();
            OrderListView.ItemsSource = null;
            OrderListView.ItemsSource = orderItemList;
            activityIndicator.IsRunning = false;
        }

    }

}
