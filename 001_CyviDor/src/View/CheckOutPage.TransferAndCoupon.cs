/*
 * Handles the checkout page's bank-transfer choice and its promo coupon. Picking a transfer entry
 * shows its number, which the copy button puts on the clipboard. The coupon button either
 * validates a new code through CouponController or, after confirmation, removes the coupon already
 * stored in order.Coupon. Applying and removing go through ApplyDiscount, which moves
 * order.Discount in opposite directions and then recalculates the total, so the two cancel out.
 */
using cyviDor.Controller;
using cyviDor.Model;
using cyviDor.Resources;
using cyviDor.Services;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    public partial class CheckOutPage : ContentPage
    {
        private void PaymentsTransferCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected item is read; its name goes to a field, while the number is
            // shown in a label that the copy button later reads.
            var item = (PaymentTransfer)e.CurrentSelection[0];
            this.PaymentsTransferNumber.Text = item.Number;
            this.PaymentsTransferName = item.Name;
            this.SLPaymentsTransferDetail.IsVisible = this.SLPaymentsTransferOption.IsVisible = true;
            this.PaymentsTransferLabelCopy.Text = AppResources.LbLabelCopy;
        }

        private async void BtnCopyPaymentTransfer_Clicked(object sender, EventArgs e)
        {            
            // The clipboard gets whatever the number label shows at click time.
            await Clipboard.SetTextAsync(this.PaymentsTransferNumber.Text);
            this.PaymentsTransferLabelCopy.Text = AppResources.LbMessageCopied;
            await DisplayAlert(AppResources.MessageSuccess, AppResources.LbMessageCopied, AppResources.MessageOK);
        }

        private async void BtnCoupon_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(EPromoCode.Text))
            {
                await DisplayAlert(AppResources.MessageError, AppResources.MessageValidateCouponNotNull, AppResources.MessageOK);
                EPromoCode.Text = "";
                EPromoCode.IsReadOnly = false;
                return;
            }

            // A stored coupon turns this button into a remove action, because StyleApplyCoupon
            // relabels it as cancel after a successful validation.
            if (order.Coupon != null)
            {                
                if (await DisplayAlert(AppResources.LbOrder, string.Format(AppResources.MessageValidateCouponApplied, order.Coupon.Code, order.Coupon.Discount), AppResources.MessageContinue, AppResources.MessageCancel))
                {
                    // This undoes the earlier subtraction, so it must run before order.Coupon is
                    // cleared. For example, a Discount of -10 after applying a 10 coupon returns
                    // to 0.
                    ApplyDiscount(order.Coupon.Discount);
                    StyleApplyCoupon("", false, AppResources.ButtonApplyCoupon, "buttonAddToCar");
                    order.Coupon = null;
                }
            }
            else
            {
                // Disabling the button during the request blocks repeat taps. Exceptions are
                // caught inside ValidateCoupon, so the button is re-enabled afterwards.
                ButtonCoupon.IsEnabled = false;
                await ValidateCoupon();
                ButtonCoupon.IsEnabled = true;
            }  
        }

        private async Task ValidateCoupon()
        {
            try
            {                
                object result = await new CouponController().ValidateCoupon(EPromoCode.Text, order.User.Email, totalItemsOrder);               

                // The controller returns either an Error or a Coupon as a plain object, so the
                // branch is chosen by the runtime type name.
                if (result.GetType().Name.Equals("Error"))
                {
                    await DisplayAlert(AppResources.MessageError, ((Error)result).message, AppResources.MessageOK);
                    EPromoCode.Text = "";
                    order.Coupon = null;
                    return;
                }

                Coupon couponResponse = result as Coupon;
                order.Coupon = couponResponse;               
                ApplyDiscount(couponResponse.Discount, true);
                await DisplayAlert(AppResources.MessageSuccess, string.Format(AppResources.MessageSuccessCoupon, couponResponse.Discount), AppResources.MessageOK);
                StyleApplyCoupon(couponResponse.Code, true, AppResources.ButtonCancelCoupon, "buttonCancel");


            }
            catch (Exception ex)
            {                
                await DisplayAlert(AppResources.MessageError, ex.Message, AppResources.MessageOK);
            }            
        }

        private void StyleApplyCoupon(string code, bool readOnly, string textButton, string styleButton)
        {
            ButtonCoupon.Text = textButton;
            // The style is looked up by its key in the application's resource dictionary.
            ButtonCoupon.Style = (Style)Application.Current.Resources[styleButton];
            EPromoCode.Text = string.IsNullOrEmpty(code) ? "" : code;
            EPromoCode.IsReadOnly = readOnly;
        }

        private void ApplyDiscount(double discount, bool addDiscount = false) 
        {
            // With addDiscount false this adds discount to order.Discount; with true it subtracts
            // it. Only the compound assignment's result is kept.
            order.Discount = !addDiscount ? order.Discount += discount : order.Discount -= discount;            
            calcTotal();
            
        }

    }
}
