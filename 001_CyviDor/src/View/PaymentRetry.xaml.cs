/*
 * Shows transaction details passed in by the caller and lets the user retry a PSE bank-transfer
 * charge for the same order. The constructor keeps the payer data and fills the labels. The retry
 * button builds a charge with UtilPayment and sends it through PaymentController; on a pending
 * answer it opens the returned bank URL in WebAuthenticator. The codes returned by that redirect
 * are mapped to a status that completes the caller's TaskCompletionSource, and the page then pops
 * itself.
 */
using System;
using cyviDor.Controller;
using cyviDor.Model;
using cyviDor.Model.Payu;
using cyviDor.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentRetry : ContentPage
    {
        /// <summary>
        /// Payer data kept from the constructor, so every retry click sends the same PSE charge
        /// parameters.
        /// </summary>
        private string pseCodeBank;
        private string name;
        private string userType;
        private string typeId;
        private string IdValue;

        /// <summary>
        /// Supplied by the caller, who awaits its result. Because TrySetResult is used, only the
        /// first status set is kept and later calls do nothing.
        /// </summary>
        private readonly System.Threading.Tasks.TaskCompletionSource<string> tcsResultPayment;
        private Order _order;

        private Order order
        {
            get => _order;
            set
            {
                // Property-changed fires only when a different order is assigned.
                if (Equals(_order, value))
                    return;
                _order = value;
                OnPropertyChanged();
            }
        }

        public PaymentRetry(Order order_, System.Threading.Tasks.TaskCompletionSource<string> tcsResultPayment_,
            string pseCodeBank_, string name_, string userType_,
            string typeId_, string Id_, string enterprise_, string dateTransaction_, string status_, string referenceCode_,
            string transactionId_, string cus_, string pseBank_, string txValue_, string currency_, string description_,
            string pseReference1_)
        {
            pseCodeBank = pseCodeBank_;
            name = name_;
            userType = userType_;
            typeId = typeId_;
            IdValue = Id_;
            InitializeComponent();
            // The reference code arrives URL-escaped and is decoded for display, so "A%20B" shows
            // as "A B".
            string referenceCode = Uri.UnescapeDataString(referenceCode_);
            lblEnterprise.Text = enterprise_;
            lblDateTransaction.Text = dateTransaction_;
            lblStatus.Text = status_;
            lblReferenceCode.Text = referenceCode;
            lblTransactionId.Text = transactionId_;
            lblCus.Text = cus_;
            lblPseBank.Text = pseBank_;
            lblTxValue.Text = txValue_;
            lblCurrency.Text = currency_;
            lblDescription.Text = description_;
            lblPseReference1.Text = pseReference1_;
            this.order = order_;
            this.tcsResultPayment = tcsResultPayment_;
        }

        /// <summary>
        /// Returns true only when the gateway response is non-null and its trimmed, upper-cased
        /// status equals PENDING. In that case it marks the order prepaid and stores the response,
        /// whose bankUrl the click handler needs next. The request is built from order1, but the
        /// gateway URL comes from the order property.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> createChargePse(string pseCodeBank, string name_, string userType, string typeId, string Id, double total, Order order1)
        {
            PaymentController paymentController = new PaymentController();
            ChargeRequestPayu chargeRequestPayu = UtilPayment.CreateChargePSE(pseCodeBank, name_, userType, typeId, Id, total, order1);
            ChargeResponse chargeResponse = await paymentController.SendChargePayu(chargeRequestPayu, order.Location.PaymentConfig.PayuConfig.Url);
            if (chargeResponse != null && chargeResponse.Status.Trim().ToUpper().Equals(UtilConstantsPayu.PENDING))
            {
                order.Prepaid = true;
                order.ChargeResponse = chargeResponse;
                return true;
            }
            return false;
        }

        private async void Button_Reintento_Clicked(System.Object sender, System.EventArgs e)
        {
            double total = (double)order.Total;
            if (! await createChargePse(pseCodeBank, name, userType, typeId, IdValue, total, order))
            {
                // The task completes with FAILED here, yet the page stays open, so a later retry
                // cannot change the result the caller receives.
                tcsResultPayment?.TrySetResult(UtilConstantsPayu.FAILED);
                await DisplayAlert("ERROR", "Error al realizar la transacción!", "ERROR");
            }
            else
            {
                // These defaults mean that if authentication throws or the callback lacks either
                // key, no branch below matches and the status stays FAILED.
                string polTransactionState = "0";
                string polResponseCode = "0";
                string statusTransaction = UtilConstantsPayu.FAILED;
                try
                {
                    // Opens the bank page and waits for a redirect to RESPONSE_URL. The properties
                    // read below come from that redirect.
                    WebAuthenticatorResult result = await WebAuthenticator.AuthenticateAsync(
                    new Uri(order.ChargeResponse.bankUrl),
                    new Uri(UtilConstantsPayu.RESPONSE_URL));

                    foreach (var prop in result.Properties)
                    {
                        if (prop.Key.Equals("polTransactionState"))
                        {
                            polTransactionState = prop.Value;
                        }
                        if (prop.Key.Equals("polResponseCode"))
                        {
                            polResponseCode = prop.Value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After the error is shown, execution continues with the default codes.
                    await DisplayAlert("error", ex.Message, "error");
                }
                // 4/1 maps to approved, 6/5 to failed, 6/4 to rejected, and 7 to pending with any
                // response code. Any other pair keeps FAILED and shows no alert.
                if (polTransactionState.Equals("4") && polResponseCode.Equals("1"))
                {
                    statusTransaction = UtilConstantsPayu.APPROVED;
                }
                else if (polTransactionState.Equals("6") && polResponseCode.Equals("5"))
                {
                    statusTransaction = UtilConstantsPayu.FAILED;
                    await DisplayAlert("ERROR", "Error al realizar la transacción!", "ERROR");
                }
                else if (polTransactionState.Equals("6") && polResponseCode.Equals("4"))
                {
                    statusTransaction = UtilConstantsPayu.REJECTED;
                    await DisplayAlert("ERROR", "Error al realizar la transacción!", "ERROR");
                }   
                else if (polTransactionState.Equals("7"))
                {
                    statusTransaction = UtilConstantsPayu.PENDING;
                }
                tcsResultPayment?.TrySetResult(statusTransaction); 
                
                await Navigation.PopAsync();
            }
        }
    }
}
