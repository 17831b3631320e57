/*
 * Shows one order's line items and money amounts in a popup of fixed size, centred in its parent.
 * The constructor that takes an order stores it and binds the page to itself. OnAppearing then
 * fills the list and the labels from that order, so the page needs an order set before it is
 * shown.
 */
using cyviDor.Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupOrder : PopupPage
    {
        Order _orderUser;
        Order OrderUser
        {
            get { return _orderUser; }
            set
            {
                // Setting an equal order again raises no change notification.
                if (Object.Equals(_orderUser, value)) return;
                _orderUser = value;
                OnPropertyChanged(nameof(OrderUser));
            }
        }
        public PopupOrder()
        {
            InitializeComponent();
        }
        public PopupOrder(Model.Order OrderUserLast){
            InitializeComponent(); 
            OrderUser = OrderUserLast;
            BindingContext = this;
        }
        protected override void OnAppearing()
        {
            OrderDetailUserList.ItemsSource = OrderUser.OrderItems;

            // The delivery title and fee are made visible only when the fee is positive; otherwise
            // their visibility is left unchanged.
            if (OrderUser.deliveryFee > 0)
            {
                LbDeliveryTitle.Text = cyviDor.Resources.AppResources.LbDeliveryFee;
                LbDeliveryTitle.IsVisible = true;
                LbDeliveryFee.Text = OrderUser.deliveryFee.ToString("C");
                LbDeliveryFee.IsVisible = true;
            }

            LbDeliveryFee.Text = OrderUser.deliveryFee.ToString("C");

            // Each "C" format uses the current culture's currency format.
            LbDiscount.Text = OrderUser.Discount.Value.ToString("C");
            LbFee.Text = OrderUser.fee.ToString("C");
            LbTax.Text = OrderUser.tax.ToString("C");
            LbTotal.Text = OrderUser.Total.Value.ToString("C");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Size when parent layout size changes position and size
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // The box is always 350 by 600. For example, a parent 400 wide gives an x offset of
            // (400 - 350) / 2 = 25, and a parent narrower than the box gives a negative offset.
            int h = 600;
            int w = 350;
            base.LayoutChildren(x + ((width - w) / 2), y + ((height - h) / 2), w, h);
        }
        async void ClosePopupClicked(object sender, EventArgs e)
        {
            // Removes the top popup from the popup navigation stack.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
