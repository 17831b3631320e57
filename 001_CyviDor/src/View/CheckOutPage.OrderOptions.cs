/*
 * Code-behind for the checkout page: removing cart items, registering a guest as a full user,
 * switching fulfilment and payment options, redeeming reward points for discounts, tips, and
 * charging a card through one of two payment providers. Most handlers write choices straight into
 * the shared order object and then call calcTotal so the displayed totals follow each change.
 * ValidateFields sets which controls are shown and enabled from the config, the location's payment
 * settings and the guest flag, and it is called again after items are removed. Card charges
 * validate the entry fields first, then build a token and a charge request, and mark the order as
 * prepaid only when the provider reports success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using cyviDor.Controller;
using cyviDor.Model;
using cyviDor.Model.Payu;
using cyviDor.Resources;
using cyviDor.Util;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChargeResponse = cyviDor.Model.ChargeResponse;

namespace cyviDor.View
{
    public partial class CheckOutPage : ContentPage
    {
        /// <summary>
        /// Asks for confirmation, then removes the tapped item, which arrives as the button's
        /// CommandParameter. Any rewards discount is cleared because the item total it was checked
        /// against has changed.
        /// </summary>
        private async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            var imageButton = (ImageButton)sender;
            var item = imageButton.CommandParameter as OrderItem;
            var result = await DisplayAlert(AppResources.MessageDeleteRemoveCart, AppResources.MessageDeleteItemOrder + " " + item.Name + " ?", AppResources.MessageDelete, AppResources.MessageCancel);
            if (result)
            {
                // The item is removed from both the page's list and the order's own collection, so
                // the two stay in step.
                orderItemList.Remove(item);
                order.OrderItems.Remove(item);
                ResetDiscount();
                calcTotal();
                ValidateFields();
                // Setting ItemsSource to null and back makes the list view read the changed
                // collection again.
                OrderListView.ItemsSource = null;
                OrderListView.ItemsSource = orderItemList;
                // If the cart is now empty, the caller waiting on tcsOrder gets a fresh order that
                // keeps only the user and location, and the page closes.
                if (orderItemList.Count <= 0)
                {
                    Order orderNavigation = new Order();
                    orderNavigation.User = order.User;
                    orderNavigation.Location = order.Location;
                    tcsOrder?.SetResult(orderNavigation);
                    await Navigation.PopAsync();
                }
            }

        }

        /// <summary>
        /// Signs up the guest's email and password and gets an auth token. A non-empty token marks
        /// the session as registered and creates the user record, with welcome points when rewards
        /// are on. It returns true even when the token is empty, and false only when an exception
        /// is thrown.
        /// </summary>
        private async Task<bool> CreateUser(User user)
        {
            try
            {
                var userController = new UserController();
                var token = await auth.SignUpWithEmailPasswordFromGuess(user.Email.Trim(), user.Passwd.Trim());

                if (token != "")
                {
                    if (config.Rewards.RewardsEnabled)
                    {
                        // With welcome points enabled the new account starts with PointsWelcome
                        // points; otherwise it starts at 0.
                        order.User.Rewards.Active = true;
                        order.User.Rewards.TotalPoints = config.Rewards.RewardsWelcomeEnabled ? config.Rewards.PointsWelcome : 0;
                    }

                    // These stored properties are what ValidateFields reads later; IsLoggedGuess
                    // is stored as the string "False".
                    Application.Current.Properties["AuthToken"] = token;
                    Application.Current.Properties["IsLoggedGuess"] = bool.FalseString;

                    order.User.Passwd = "guess_user";
                    
                    await userController.CreateUser(order.User);

                    await DisplayAlert(AppResources.MessageCreateAccountConfirm,
                            AppResources.MessageRegisterUserSuccess, AppResources.MessageOK);
                }

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the visible and enabled state of the page from config, the location's payment
        /// settings and the guest flag. The blocks run in order, so later blocks can override
        /// earlier ones, for example by hiding pay-in-store when delivery is selected.
        /// </summary>
        private void ValidateFields()
        {
            IdNumber.IsVisible = config.IdNumberEnabled;
            // A missing key counts as not a guest.
            isLoggedGuess = Application.Current.Properties.ContainsKey("IsLoggedGuess")
                ? Convert.ToBoolean(Application.Current.Properties["IsLoggedGuess"])
                : false;

            // Guests get the register option, checked, with empty and enabled password fields, and
            // cannot redeem points.
            if (isLoggedGuess)
            {
                SLRegisterUser.IsVisible = true;
                CBRegisterUser.IsChecked = true;
                EPassword.IsEnabled = true;
                EPassword.Text = "";
                ECPassword.IsEnabled = true;
                ECPassword.Text = "";
                SLRedeemPoints.IsVisible = false;
                RBRedeemPointsValue1.IsEnabled = false;
                RBRedeemPointsValue2.IsEnabled = false;
                RBRedeemPointsValue3.IsEnabled = false;
                RBRedeemPointsValue4.IsEnabled = false;
                user.IsEnabled = true;
            }
            else
            {
                user.IsEnabled = false;
                SLRegisterUser.IsVisible = false;
                CBRegisterUser.IsChecked = false;
                EPassword.IsEnabled = false;
                EPassword.Text = "";
                ECPassword.IsEnabled = false;
                ECPassword.Text = "";
                // Registered users see the redeem options only when rewards are enabled both in
                // the config and on their own account.
                if (config.Rewards.RewardsEnabled && order.User.Rewards.Active)
                {
                    ValidateDiscountValueRewards();
                }
                else
                {
                    SLRedeemPoints.IsVisible = false;
                    RBRedeemPointsValue1.IsEnabled = false;
                    RBRedeemPointsValue2.IsEnabled = false;
                    RBRedeemPointsValue3.IsEnabled = false;
                    RBRedeemPointsValue4.IsEnabled = false;
                }
            }

            // Pay-in-store comes first as the default ("PR"). The credit-card block below runs
            // afterwards, so when card payment is enabled the card button ends up checked.
            // PaymentType is set directly only in the store-enabled and card-disabled branches.
            if (order.Location.PaymentConfig.PayStoreEnabled)
            {
                RBPayStore.IsVisible = true;
                RBPayStore.IsChecked = true;
                order.PaymentType = "PR";
            }
            else
            {
                RBPayStore.IsVisible = false;
                RBPayCC.IsChecked = true;
                RBPayStore.IsChecked = false;
                order.PaymentType = "CC";
            }

            if (config.PayCreditCardEnabled)
            {
                RBPayCC.IsVisible = true;
                RBPayCC.IsChecked = true;

            }
            else
            {
                RBPayCC.IsVisible = false;
                RBPayCC.IsChecked = false;
                RBPayStore.IsChecked = true;
                order.PaymentType = "PR";
            }

            RBPayPSE.IsVisible = order.Location.PaymentConfig.payPseEnabled;
            RBPayDF.IsVisible = order.Location.PaymentConfig.PayDataphoneEnabled;
            RBPayCash.IsVisible = order.Location.PaymentConfig.PayCashEnabled;
            RBPayTF.IsVisible = order.Location.PaymentConfig.PayTransferEnabled;

            if (!config.AddTipEnabled)
            {
                SLAddTip.IsVisible = false;
            }
            // When delivery is enabled but not active, the delivery option is shown but cannot be
            // chosen.
            if (config.ConfigDelivery.deliveryEnabled)
            {
                RBDelivery.IsVisible = true;
                RBPickUp.IsVisible = true;
                if (!config.ConfigDelivery.deliveryActive)
                {
                    RBDelivery.IsEnabled = false;
                }
                else
                {
                    RBDelivery.IsEnabled = true;
                }
            }
            else
            {
                RBDelivery.IsVisible = false;
                RBPickUp.IsVisible = false;
            }
            lblFeeFree.IsVisible = lblDeliveryFreeTitle.IsVisible = false;
            // The time label shows a ten-minute window. For example, a deliveryTime of 30 gives
            // "30 - 40" followed by the minutes text.
            if (RBDelivery.IsChecked)
            {
                SLDelivery.IsVisible = true;
                lblDeliveryFee.IsVisible = true;
                lblDeliveryTitle.IsVisible = true;
                lblFeeFree.IsVisible = lblDeliveryFreeTitle.IsVisible = config.ConfigDelivery.DeliveryFree;
                order.OrderType = "DELIVERY";
                lblTime.Text = AppResources.LbDeliveryTime + " " + config.ConfigDelivery.deliveryTime.ToString() + " - " + (config.ConfigDelivery.deliveryTime + 10).ToString() + " " + AppResources.LbMinutes;

                // Delivery orders cannot be paid in store, so that option is hidden.
                RBPayStore.IsVisible = false;
            }
            else
            {
                SLDelivery.IsVisible = false;
                lblDeliveryFee.IsVisible = false;
                lblDeliveryTitle.IsVisible = false;
                order.OrderType = "PICKUP";
                lblTime.Text = AppResources.LbPickupTime + " " + config.orderTime.ToString() + " - " + (config.orderTime + 10).ToString() + " " + AppResources.LbMinutes;
            }

            SLCoupon.IsVisible = order.Location.CouponEnabled;
            // A coupon that is already applied is shown in its applied state, with the
            // cancel-coupon button.
            if (order.Coupon != null)
            {
                StyleApplyCoupon(order.Coupon.Code, true, AppResources.ButtonCancelCoupon, "buttonCancel");
            }
        }

        /// <summary>
        /// Returns true when the pair fails the checks: either value is empty or shorter than 6
        /// characters, or the two differ. It returns false only for two equal passwords of 6 or
        /// more characters.
        /// </summary>
        private bool ValidatePassword(string password, string confirmPassword)
        {
            if (String.IsNullOrEmpty(password) || password.Length < 6 || String.IsNullOrEmpty(confirmPassword) || confirmPassword.Length < 6)
            {
                return true;
            }
            else
            {
                if (!password.Equals(confirmPassword))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Enables the two password fields when registration is checked and disables them when it
        /// is not. Both are cleared either way, so a half-typed password never carries over.
        /// </summary>
        private void CBRegisterUser_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (CBRegisterUser.IsChecked)
            {
                EPassword.IsEnabled = true;
                EPassword.Text = "";
                ECPassword.IsEnabled = true;
                ECPassword.Text = "";
            }
            else
            {
                EPassword.IsEnabled = false;
                EPassword.Text = "";
                ECPassword.IsEnabled = false;
                ECPassword.Text = "";
            }
        }

        /// <summary>
        /// Labels the four redeem options and enables each of the first three only when the user's
        /// points value and the order's item total both reach that discount. Value4 is the "no
        /// discount" choice. A Value4 of 0 gets the without-discount label.
        /// </summary>
        private void ValidateDiscountValueRewards()
        {
            // Points already redeemed are added back, so a redemption already on this order still
            // counts. For example, 300 total plus 100 redeemed, with PointsDollarsConfig 100 and
            // DollarsPointsConfig 1, gives 4.
            var pointsForOneDollar = (order.User.Rewards.TotalPoints + order.User.Rewards.RedeemedPoints) / config.Rewards.PointsDollarsConfig * config.Rewards.DollarsPointsConfig;
            SLRedeemPoints.IsVisible = true;
            RBRedeemPointsValue1.Content = String.Format(AppResources.LbDiscountValue, config.Rewards.Discount.Value1);
            RBRedeemPointsValue2.Content = String.Format(AppResources.LbDiscountValue, config.Rewards.Discount.Value2);
            RBRedeemPointsValue3.Content = String.Format(AppResources.LbDiscountValue, config.Rewards.Discount.Value3);
            RBRedeemPointsValue4.Content = config.Rewards.Discount.Value4 == 0 ? AppResources.LbDiscountWithout : String.Format(AppResources.LbDiscountValue, config.Rewards.Discount.Value4);

            if (pointsForOneDollar >= config.Rewards.Discount.Value1 && totalItemsOrder >= config.Rewards.Discount.Value1)
            {
                RBRedeemPointsValue1.IsEnabled = true;
                // Re-checks the option that matches the discount already on the order, so the
                // selection survives a refresh.
                RBRedeemPointsValue1.IsChecked = (order.OrderRewards.Discount == config.Rewards.Discount.Value1);
            }
            else
            {
                RBRedeemPointsValue1.IsEnabled = false;
            }

            if (pointsForOneDollar >= config.Rewards.Discount.Value2 && totalItemsOrder >= config.Rewards.Discount.Value2)
            {
                RBRedeemPointsValue2.IsEnabled = true;
                RBRedeemPointsValue2.IsChecked = (order.OrderRewards.Discount == config.Rewards.Discount.Value2);
            }
            else
            {
                RBRedeemPointsValue2.IsEnabled = false;
            }

            if (pointsForOneDollar >= config.Rewards.Discount.Value3 && totalItemsOrder >= config.Rewards.Discount.Value3)
            {
                RBRedeemPointsValue3.IsEnabled = true;
                RBRedeemPointsValue3.IsChecked = (order.OrderRewards.Discount == config.Rewards.Discount.Value3);
            }
            else
            {
                RBRedeemPointsValue3.IsEnabled = false;
            }

            // The opt-out option is usable only if some real discount is available, and it is
            // selected when none of the first three is.
            if (RBRedeemPointsValue1.IsEnabled || RBRedeemPointsValue2.IsEnabled || RBRedeemPointsValue3.IsEnabled)
            {
                RBRedeemPointsValue4.IsEnabled = true;
                if (!RBRedeemPointsValue1.IsChecked && !RBRedeemPointsValue2.IsChecked && !RBRedeemPointsValue3.IsChecked)
                {
                    RBRedeemPointsValue4.IsChecked = true;
                }
            }
            else
            {
                RBRedeemPointsValue4.IsEnabled = false;
            }
        }

        /// <summary>
        /// CheckedChanged fires on both check and uncheck; AssignDiscount ignores the uncheck.
        /// </summary>
        private void RBRedeemPointsValue1_Checked(object sender, CheckedChangedEventArgs e)
        {
            AssignDiscount(RBRedeemPointsValue1.IsChecked, config.Rewards.Discount.Value1);
        }

        private void RBRedeemPointsValue2_Checked(object sender, CheckedChangedEventArgs e)
        {
            AssignDiscount(RBRedeemPointsValue2.IsChecked, config.Rewards.Discount.Value2);
        }

        private void RBRedeemPointsValue3_Checked(object sender, CheckedChangedEventArgs e)
        {
            AssignDiscount(RBRedeemPointsValue3.IsChecked, config.Rewards.Discount.Value3);
        }

        /// <summary>
        /// Choosing no discount removes whatever reward discount was applied, then zeroes the
        /// points and discount and marks the rewards as placed rather than redeemed.
        /// </summary>
        private void RBRedeemPointsValue4_Checked(object sender, CheckedChangedEventArgs e)
        {
            if (RBRedeemPointsValue4.IsChecked)
            {
                ApplyDiscount(order.OrderRewards.Discount, false);
                order.OrderRewards.PointsOrder = 0;
                order.OrderRewards.Discount = 0;
                order.OrderRewards.Status = UtilConstants.REWARDS_STATUS_PLACED;
            }
        }

        /// <summary>
        /// Converts the dollar discount into points and asks the user to confirm. On confirm the
        /// reward is recorded on the order and applied; on cancel the selection returns to the
        /// no-discount option, whose handler clears any earlier reward.
        /// </summary>
        private async void AssignDiscount(bool isChecked, int valueDiscount)
        {
            if (isChecked)
            {
                // For example, a discount of 5 with DollarsPointsConfig 1 and PointsDollarsConfig
                // 100 costs 500 points.
                var pointDiscount = valueDiscount / config.Rewards.DollarsPointsConfig * config.Rewards.PointsDollarsConfig;
                var result = await DisplayAlert(AppResources.LbDiscountRewards, String.Format(AppResources.LbDiscountRewardsMessage, valueDiscount, pointDiscount), AppResources.MessageContinue, AppResources.MessageCancel);
                if (result)
                {
                    // The previously held reward discount is added into order.Discount before it
                    // is replaced by the new value.
                    order.Discount = order.Discount + order.OrderRewards.Discount;
                    // Points are stored as a negative number because they are being spent.
                    order.OrderRewards.PointsOrder = -pointDiscount;
                    order.OrderRewards.Discount = valueDiscount;
                    order.OrderRewards.Status = UtilConstants.REWARDS_STATUS_REDEEM;
                    ApplyDiscount(order.OrderRewards.Discount, true);
                }
                else
                {
                    RBRedeemPointsValue4.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Removes any applied reward discount and unchecks all four options. Unlike the opt-out
        /// handler, it marks the rewards as not applicable. Used when the cart changes.
        /// </summary>
        private void ResetDiscount()
        {
            ApplyDiscount(order.OrderRewards.Discount, false);
            order.OrderRewards.PointsOrder = 0;
            order.OrderRewards.Discount = 0;
            order.OrderRewards.Status = UtilConstants.REWARDS_STATUS_NOT_APLICABLE;
            RBRedeemPointsValue1.IsChecked = false;
            RBRedeemPointsValue2.IsChecked = false;
            RBRedeemPointsValue3.IsChecked = false;
            RBRedeemPointsValue4.IsChecked = false;
        }


        /// <summary>
        /// Charges the card through PayU. It checks the minimum amount and that the location has a
        /// PayU config, validates the fields, builds a token request, then sends the charge. It
        /// returns true only when the trimmed, upper-cased status equals the approved constant, and
        /// then it records the response and marks the order prepaid.
        /// </summary>
        private async Task<bool> createChargePayu(double amount)
        {
            if(amount < config.MinPayValueCreditCard)
            {
                await DisplayAlert(AppResources.MessageError, "El valor mínimo  para pagos con tarjeta es de $" + config.MinPayValue, AppResources.MessageOK);
                return false;
            }
            
            if (order.Location.PaymentConfig == null || order.Location.PaymentConfig.PayuConfig == null)
            {
                await DisplayAlert(AppResources.MessageError, "No está establecida la configuración para esta sucursal", AppResources.MessageOK);
                return false;
            }

            if (!await validatePaymentMethodAsync("PAYU"))
            {
                return false;
            }

            var paymentController = new PaymentController();
            TokenRequest tokenRequest = null;
            var fullName = order.User.FirstName + " " + order.User.LastName;
            try
            {
                CreditCardTokenResponse responsetoken = null;
                // The expiry is split as month from the first two characters and year from the
                // rest with any leading slash removed. "08/27" gives 8 and 27, and "082027" gives
                // 8 and 2027.
                tokenRequest = UtilPayment.CreateTokenPayu(CCNumber.Text.Replace(" ", string.Empty), int.Parse(CCExpDate.Text.Substring(0, 2)), int.Parse(CCExpDate.Text.Substring(2).TrimStart('/')), CVV.Text, CCNumber.Text, fullName, order.Location.PaymentConfig);


                // With tokenization off, a local response is built carrying the request's token
                // and a SUCCESS code, so the charge step below still runs.
                if (UtilConstantsPayu.UseToken)
                {
                    responsetoken = await paymentController.sendTokenPayu(tokenRequest, order.Location.PaymentConfig.PayuConfig.Url);
                }
                else
                {
                    responsetoken = new CreditCardTokenResponse();
                    responsetoken.CreditCardToken = tokenRequest.CreditCardToken;
                    responsetoken.Code = "SUCCESS";
                }
                

                // A provider ERROR code ends the attempt and shows the provider's error text.
                if (responsetoken != null && responsetoken.Code.Equals("ERROR"))
                {
                    await DisplayAlert(AppResources.MessageError, responsetoken.Error, AppResources.MessageOK);
                    return false;
                }
                
                if ((responsetoken != null && responsetoken.Code.Equals("SUCCESS")) || !UtilConstantsPayu.UseToken)
                {
                    var chargeRequest = UtilPayment.CreateChargePayu(amount, order, responsetoken);
                    var response = await paymentController.SendChargePayu(chargeRequest, order.Location.PaymentConfig.PayuConfig.Url);

                    if (response != null && response.Status.Trim().ToUpper().Equals(UtilConstantsPayu.APPROVED))
                    {
                        order.Prepaid = true;
                        order.ChargeResponse = response;
                        return true;
                    }
                    await DisplayAlert(response.Status, response.Message, AppResources.MessageOK);
                    return false;
                }
            }
            catch (Exception e)
            {
                await DisplayAlert(AppResources.MessageError, e.Message, AppResources.MessageOK);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Charges the card through Stripe. It validates the fields including the zip code, creates
        /// a token with the location's publishable key, and sends a charge with the location's fee
        /// and connected account. Only a "succeeded" status marks the order prepaid with the fee
        /// billed.
        /// </summary>
        private async Task<bool> createChargeAsync(double amount)
        {
            if (!await validatePaymentMethodAsync("STRIPE"))
            {
                return false;
            }

            var token = "";
            var UtilPay = new UtilPayment();
            try
            {
                token = UtilPay.CreateToken(CCNumber.Text, int.Parse(CCExpDate.Text.Substring(0, 2)), int.Parse(CCExpDate.Text.Substring(2).TrimStart('/')), CVV.Text, ZipCode.Text, order.Location.PaymentConfig.PkStripe);
            }
            catch (Exception e)
            {
                await DisplayAlert(AppResources.MessageError, e.Message, AppResources.MessageOK);
                return false;
            }

            var chargeRequest = new ChargeRequest();
            // The amount is sent in cents, so 12.50 becomes 1250.
            chargeRequest.Amount = Convert.ToInt32(amount * 100);
            chargeRequest.Token = token;
            chargeRequest.Description = order.User.FirstName + " " + order.User.LastName + " Order";
            chargeRequest.Fee = order.Location.PaymentConfig.FeeCharge;
            chargeRequest.ConnectedAccount = order.Location.PaymentConfig.ConnectedAccountId;
            var paymentController = new PaymentController();

            var response = await paymentController.CreateCharge(chargeRequest);

            if (response != null && response.Status.Equals("succeeded"))
            {
                order.Prepaid = true;
                order.ChargeResponse = response;
                order.BilledFee = true;
                return true;
            }

            await DisplayAlert(AppResources.MessageError, response?.Message, AppResources.MessageOK);
            return false;
        }

        /// <summary>
        /// Clears the card fields and resets the tip text to "0". Payment handlers that leave card
        /// payment call this so old card data is not kept.
        /// </summary>
        private void cleanPaymentDetails()
        {
            CCNumber.Text = "";
            CCExpDate.Text = "";
            CVV.Text = "";
            ZipCode.Text = "";
            TXTTIP.Text = "0";
        }

        /// <summary>
        /// Shows an alert for the first field that fails and returns false. The card number may
        /// contain spaces but must otherwise be digits, of any length. The expiry must be MM or MM/
        /// followed by a two- or four-digit year. The CVV must be 3 or 4 digits.
        /// </summary>
        private async Task<bool> validatePaymentMethodAsync(String paymentProvider)
        {
            if (CCNumber.Text == null || !Regex.IsMatch(CCNumber.Text.Replace(" ", string.Empty), @"^[0-9]+$"))
            {
                await DisplayAlert(AppResources.MessageError, AppResources.MessageValidCreditCardNumber, AppResources.MessageOK);
                return false;
            }
            if (CCExpDate.Text == null || !Regex.IsMatch(CCExpDate.Text, @"^(0[1-9]|1[0-2])\/?([0-9]{4}|[0-9]{2})$"))
            {
                await DisplayAlert(AppResources.MessageError, AppResources.MessageValidCreditCardExpirationDate, AppResources.MessageOK);
                return false;
            }
            if (CVV.Text == null || !Regex.IsMatch(CVV.Text, @"^[0-9]{3,4}$"))
            {
                await DisplayAlert(AppResources.MessageError, AppResources.MessageValidCreditCardCvv, AppResources.MessageOK);
                return false;
            }
            // Only non-PayU providers require a five-digit zip code.
            if (!paymentProvider.Equals("PAYU"))
            {
                if (ZipCode.Text == null || !Regex.IsMatch(ZipCode.Text, @"^\d{5}$"))
                {
                    await DisplayAlert(AppResources.MessageError, AppResources.MessageValidCreditCardZipCode, AppResources.MessageOK);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Card payment shows the card-entry section and hides the transfer section. It does not
        /// clear the fields or recalculate the total.
        /// </summary>
        private void RBPayCC_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SLPaymentInfo.IsVisible = true;
            SLPaymentsTransfer.IsVisible = false;
            order.PaymentType = "CC";
        }

        private void RBPayStore_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SLPaymentInfo.IsVisible = SLPaymentsTransfer.IsVisible = false;
            order.PaymentType = "PR";
            cleanPaymentDetails();
            calcTotal();
        }

        /// <summary>
        /// Takes the first selected percentage and applies it to the total without the current tip.
        /// For example, a Total of 55 with a Tip of 5 at 0.10 gives 5.00, which is written as
        /// currency text.
        /// </summary>
        private void TipsCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
               double selectionPorcentage = (Double)(e.CurrentSelection)[0];
               double pagoTip = ((double)order.Total - order.Tip) * selectionPorcentage;
               TXTTIP.Text = pagoTip.ToString("C");
        }

        /// <summary>
        /// Parses the tip text as currency in the current culture and then recalculates. An empty
        /// box or a lone "$" is accepted without an error so the user can keep typing. Any other
        /// unparsable text shows an error and resets the box to "0".
        /// </summary>
        private async void TXTTIP_TextChanged(object sender, TextChangedEventArgs e)
        {
            double number;
            CultureInfo culture = CultureInfo.CurrentCulture;
            bool result = Double.TryParse(TXTTIP.Text, NumberStyles.Currency, culture, out number);
            if (!result && TXTTIP.Text != "" && TXTTIP.Text != "$")
            {
                await DisplayAlert(AppResources.MessageError, "Invalid Value", AppResources.MessageOK);
                TXTTIP.Text = "0";
            }
            calcTotal();
        }

        /// <summary>
        /// Opens the delivery page, passing the same order and config objects.
        /// </summary>
        async void deliveryTapped(object sender, EventArgs e)
        {
            var deliveryPage = new DeliveryPage(order, config);
            await Navigation.PushAsync(deliveryPage);

        }
        /// <summary>
        /// Opens location selection, passing the same order object.
        /// </summary>
        async void OnLocationSelect(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LocationsPage(order));
        }

        /// <summary>
        /// Pickup hides every delivery-fee element, recalculates the total and shows the pickup
        /// time window. It shows pay-in-store again when the location allows it, since the delivery
        /// handler hides it.
        /// </summary>
        private void RBPickUp_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SLDelivery.IsVisible = false;
            lblDeliveryFee.IsVisible = false;
            lblDeliveryTitle.IsVisible = false;
            lblFeeFree.IsVisible = lblDeliveryFreeTitle.IsVisible = false;
            order.OrderType = "PICKUP";
            calcTotal();
            lblTime.Text = AppResources.LbPickupTime + " " + config.orderTime.ToString() + " - " + (config.orderTime + 10).ToString() + " " + AppResources.LbMinutes;

            if (order.Location.PaymentConfig.PayStoreEnabled)
            {
                RBPayStore.IsVisible = true;
            }
        }

        /// <summary>
        /// Delivery shows the fee elements, and the free-delivery labels only when DeliveryFree is
        /// set. It recalculates the total, shows the delivery time window and hides pay-in-store.
        /// </summary>
        private void RBDelivery_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SLDelivery.IsVisible = true;
            lblDeliveryFee.IsVisible = true;
            lblDeliveryTitle.IsVisible = true;
            lblFeeFree.IsVisible = lblDeliveryFreeTitle.IsVisible = config.ConfigDelivery.DeliveryFree;
            order.OrderType = "DELIVERY";
            calcTotal();
            lblTime.Text = AppResources.LbDeliveryTime + " " + config.ConfigDelivery.deliveryTime.ToString() + " - " + (config.ConfigDelivery.deliveryTime + 10).ToString() + " " + AppResources.LbMinutes;

            RBPayStore.IsVisible = false;
        }

        /// <summary>
        /// Cash ("CS") needs no card details, so the card and transfer sections are hidden, the
        /// fields cleared and the total recalculated.
        /// </summary>
        private void RBPayCash_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SLPaymentInfo.IsVisible = SLPaymentsTransfer.IsVisible = false;
            order.PaymentType = "CS";
            cleanPaymentDetails();
            calcTotal();
        }

        /// <summary>
        /// PSE hides both sections and clears the card fields. It does not call calcTotal.
        /// </summary>
        private void RBPayPSE_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SLPaymentInfo.IsVisible = SLPaymentsTransfer.IsVisible = false;
            order.PaymentType = "PSE";
            cleanPaymentDetails();
        }


        /// <summary>
        /// Dataphone ("DP") handling is the same as cash, with a different payment type code.
        /// </summary>
        private void RBPayDF_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SLPaymentInfo.IsVisible = SLPaymentsTransfer.IsVisible = false;
            order.PaymentType = "DP";
            cleanPaymentDetails();
            calcTotal();
        }

        /// <summary>
        /// Transfer ("TF") shows the transfer section instead of the card section, clears the card
        /// fields and recalculates.
        /// </summary>
        private void RBPayTF_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SLPaymentInfo.IsVisible = false;
            SLPaymentsTransfer.IsVisible = true;
            order.PaymentType = "TF";
            cleanPaymentDetails();
            calcTotal();
        }
    }
}
