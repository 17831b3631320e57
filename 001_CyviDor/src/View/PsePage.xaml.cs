/*
 * Collects the details for a bank-transfer payment of an order and runs it through an external
 * bank flow. The constructor fills the client-type and ID-type choices and starts an async load of
 * the bank list from the payment gateway, while the radio-button handlers store each choice in a
 * field. On the pay button, the fields are validated in order and a charge is created and stored
 * on the order. The user is then sent to the returned bank URL with WebAuthenticator, and the
 * properties of the callback decide a status. Failed or rejected outcomes go to PaymentRetry, and
 * the final status string reaches the caller through the optional TaskCompletionSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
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
    public partial class PsePage : ContentPage
    {
        /// <summary>
        /// Optional channel back to the page that pushed this one, which receives one of the
        /// UtilConstantsPayu status strings; every SetResult call uses ?. so a null source is
        /// simply skipped.
        /// </summary>
        private readonly TaskCompletionSource<string> tcsResultPSE;
        /// <summary>
        /// Filled by setBankList after the bank request completes, and bound to banks_ only once
        /// the copy loop ends.
        /// </summary>
        private List<Bank> banks = new List<Bank>();
        private List<FeaturesClient> featuresClients = new List<FeaturesClient>();
        private List<TypeId> typeIds = new List<TypeId>();
        private Order _order;

        /// <summary>
        /// Raises a change notification named "order" only when the new value differs by Equals, so
        /// assigning the same order again does nothing.
        /// </summary>
        private Order order
        {
            get
            {
                return _order;
            }
            set
            {
                if (Equals(_order, value))
                    return;

                _order = value;
                OnPropertyChanged("order");
            }
        }

        /// <summary>
        /// Each holds the Value of the last radio button reported for its group; the Validate
        /// methods treat null or empty as nothing chosen.
        /// </summary>
        private string typeIDSelected;
        private string bankSelected;
        private string featuresClientSelected;

        /// <summary>
        /// Leaves order and tcsResultPSE unset and binds no item sources; the payment flow reads
        /// order, so this constructor only builds the layout.
        /// </summary>
        public PsePage()
        {
            InitializeComponent();
        }

        public PsePage(Order order_, TaskCompletionSource<string> tcsResultPSE_ = null)
        {
            InitializeComponent();
            order = order_;
            tcsResultPSE = tcsResultPSE_;

            // Not awaited: the bank request runs while the constructor goes on, so the bank list
            // can appear after the other choices are already filled.
            setBankList(order);

            // Two fixed client types built here rather than fetched from the gateway.
            FeaturesClient featuresClient1 = new FeaturesClient { id = "N", name = "PERSONA NATURAL" };
            FeaturesClient featuresClient2 = new FeaturesClient { id = "J", name = "PERSONA JURIDICA" };
            featuresClients.Add(featuresClient1);
            featuresClients.Add(featuresClient2);

            featuresClient_.ItemsSource = featuresClients;

            // Nine fixed identification types, added below in this order, which is the order
            // typeId_ receives them in.
            TypeId id1 = new TypeId { id = "CC", name = "Cédula de ciudadanía."},
            id2 = new TypeId { id = "CE", name = "Cédula de extranjería."},
            id3 = new TypeId { id = "NIT", name = "Número de Identificación Tributario."},
            id4 = new TypeId { id = "TI", name = "Tarjeta de Identidad." },
            id5 = new TypeId { id = "PP", name = "Pasaporte." },
            id6 = new TypeId { id = "IDC", name = "Identificador único de cliente, para el caso de ID’s únicos de clientes/usuarios de servicios públicos"},
            id7 = new TypeId { id = "CEL", name = "En caso de identificarse a través de la línea del móvil."},
            id8 = new TypeId { id = "RC", name = "Registro civil de nacimiento." },
            id9 = new TypeId { id = "DE", name = "Documento de identificación extranjero."};

            typeIds.Add(id1);
            typeIds.Add(id2);
            typeIds.Add(id3);
            typeIds.Add(id4);
            typeIds.Add(id5);
            typeIds.Add(id6);
            typeIds.Add(id7);
            typeIds.Add(id8);
            typeIds.Add(id9);

            typeId_.ItemsSource = typeIds;
        }

        /// <summary>
        /// Builds the bank request from the order and posts it to the gateway URL from the order's
        /// location config. It then copies each returned bank into a new Bank. Because this is
        /// async void, the constructor that calls it cannot await it or catch its exceptions.
        /// </summary>
        private async void setBankList(Order order)
        {
            PaymentController _paymentController = new PaymentController();             

            BankRequestPayu bankRequestPayu = UtilPayment.CreateBanksPayu(order);

            var responseBank = await _paymentController.SendBankList(bankRequestPayu, order.Location.PaymentConfig.PayuConfig.Url);

            Bank bank;

            
            // OrderBy sorts ascending by Id whatever order the response uses, and only
            // Description, Id and PseCode are carried over.
            foreach (Bank item in responseBank.Banks.OrderBy(item => item.Id))
            {
                bank = new Bank();
                bank.Description = item.Description;
                bank.Id = item.Id;
                bank.PseCode = item.PseCode;

                banks.Add(bank);
            }

            // Assigned after the loop so the list view receives the full sorted list at once.
            banks_.ItemsSource = banks;
            
        }

        /// <summary>
        /// CheckedChanged handler that casts the sender's Value to string, so a radio button in
        /// this group with a non-string Value makes the cast throw.
        /// </summary>
        void RBDBank_Clicked(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            bankSelected = (string)radioButton.Value;
        }

        void RBDFeaturesClient_Clicked(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            featuresClientSelected = (string)radioButton.Value;
        }

        void RBDTypeId_Clicked(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            typeIDSelected = (string)radioButton.Value;
        }

        /// <summary>
        /// Runs the whole payment in sequence: validation, charge, bank redirect, result mapping
        /// and hand-off to the caller. Every validation failure shows an alert and returns before
        /// any request is sent.
        /// </summary>
        async void Button_PSE_Clicked(System.Object sender, System.EventArgs e)
        {
            string pseCodeBank, userType, typeId, Id, name_;
            pseCodeBank = bankSelected;
            userType = featuresClientSelected;
            typeId = typeIDSelected;
            Id = document.Text;
            name_ = name.Text;

            // Checks run in this order, so only the first missing field is reported; with no bank
            // and no name, only the bank message appears.
            if (!ValidateBank())
            {
                await DisplayAlert("ERROR", "ERROR Debe seleccionar un Banco", "ERROR");
                return;
            }

            if (!ValidateName())
            {
                await DisplayAlert("ERROR", "ERROR Debe digitar el nombre del Titular", "ERROR");
                return;
            }

            if (!ValidateFeaturesClient())
            {
                await DisplayAlert("ERROR", "ERROR Debe seleccionar un Tipo de Cliente", "ERROR");
                return;
            }

            if (!ValidateTypeId())
            {
                await DisplayAlert("ERROR", "ERROR Debe seleccionar un Tipo de Identificacion", "ERROR");
                return;
            }

            if (!ValidateId())
            {
                await DisplayAlert("ERROR", "ERROR Documento del Titular no es válida", "ERROR");
                return;
            }

            
            double total = order.Total.Value;

            // createChargePse stores the charge response on order, and the redirect below reads
            // bankUrl from it, so the charge must succeed first. On failure the caller gets FAILED
            // and the page closes.
            if (!await createChargePse(pseCodeBank, name_, userType, typeId, Id, total, order))
            {
                tcsResultPSE?.SetResult(UtilConstantsPayu.FAILED);
                await DisplayAlert("ERROR", "Error al realizar la transacción!", "ERROR");
                await Navigation.PopAsync();
                return;
            }

            String dateTransaction = "";
            String referenceCode = "";
            String transactionId = "";
            String cus = "";
            String pseBank = "";
            String TX_VALUE = "";
            String currency = "";
            String description = "";
            String pseReference1 = "";
            String polTransactionState = "";
            String polResponseCode = "";

            // statusTransaction starts as FAILED, so any outcome not matched below, including a
            // cancelled redirect, is handled as failed.
            String enterprise = UtilConstants.RESTAURANT_NAME;
            String nit = UtilConstantsPayu.RESTAURANT_NIT;
            String statusTransaction = UtilConstantsPayu.FAILED;

            try
            {
                // Opens the bank URL and waits until the browser returns to RESPONSE_URL; the
                // callback's values arrive in Properties.
                var authResult = await WebAuthenticator.AuthenticateAsync(new Uri(order.ChargeResponse.bankUrl), new Uri(UtilConstantsPayu.RESPONSE_URL));

                // Copies the known keys into the locals, and a key that is absent leaves its local
                // at its initial value.
                foreach (var item in authResult.Properties)
                {
                    if (item.Key.Equals("referenceCode"))
                    {
                        referenceCode = item.Value;
                    }

                    if (item.Key.Equals("transactionId"))
                    {
                        transactionId = item.Value;
                    }

                    if (item.Key.Equals("cus"))
                    {
                        cus = item.Value;
                    }

                    if (item.Key.Equals("pseBank"))
                    {
                        pseBank = item.Value;
                    }

                    if (item.Key.Equals("TX_VALUE"))
                    {
                        TX_VALUE = item.Value;
                    }

                    if (item.Key.Equals("currency"))
                    {
                        currency = item.Value;
                    }

                    if (item.Key.Equals("description"))
                    {
                        description = item.Value;
                    }

                    if (item.Key.Equals("pseReference1"))
                    {
                        pseReference1 = item.Value;
                    }

                    if (item.Key.Equals("polTransactionState"))
                    {
                        polTransactionState = item.Value;
                    }

                    if (item.Key.Equals("polResponseCode"))
                    {
                        polResponseCode = item.Value;
                    }

                    if (item.Key.Equals("processingDate"))
                    {
                        dateTransaction = item.Value;
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }

             // A cancelled redirect is swallowed above and leaves polTransactionState unset, so no
             // branch matches and the status stays FAILED. For example, state "6" with code "4"
             // gives REJECTED, state "7" gives PENDING whatever the code, and state "4" with any
             // code other than "1" stays FAILED.
             if (polTransactionState.Equals("4") && polResponseCode.Equals("1"))
            {
                statusTransaction = UtilConstantsPayu.APPROVED;
            }
            else if(polTransactionState.Equals("6") && polResponseCode.Equals("5"))
            {
                statusTransaction = UtilConstantsPayu.FAILED;
            }
            else if (polTransactionState.Equals("6") && polResponseCode.Equals("4"))
            {
                statusTransaction = UtilConstantsPayu.REJECTED;
            }
            else if (polTransactionState.Equals("7"))
            {
                statusTransaction = UtilConstantsPayu.PENDING;
            }

            // Failed or rejected payments open PaymentRetry with every collected field and wait on
            // a fresh TaskCompletionSource, whose result is passed on unchanged to this page's
            // caller.
            if (statusTransaction.Equals(UtilConstantsPayu.FAILED) || statusTransaction.Equals(UtilConstantsPayu.REJECTED))
            {
                var tcsResult = new TaskCompletionSource<string>();

                await Navigation.PushAsync(new PaymentRetry(this.order, tcsResult, pseCodeBank, name_, userType, typeId, Id, enterprise, dateTransaction, statusTransaction, referenceCode, transactionId, cus, pseBank, TX_VALUE, currency, description, pseReference1));

                String pseResult = await tcsResult.Task;

                tcsResultPSE?.SetResult(pseResult);
                await Navigation.PopAsync();
            }
            else if(statusTransaction.Equals(UtilConstantsPayu.APPROVED) || statusTransaction.Equals(UtilConstantsPayu.PENDING))
            {
                // Approved or pending results go straight to the caller without a retry page.
                tcsResultPSE?.SetResult(statusTransaction);
            }

            // Runs after both status branches.
            await Navigation.PopAsync();
        }

        private bool ValidateBank()
        {
            if (string.IsNullOrEmpty(bankSelected))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null or empty name.Text fails the check, and any exception while reading it is also
        /// treated as invalid.
        /// </summary>
        private bool ValidateName()
        {
            try
            {
                if (string.IsNullOrEmpty(name.Text))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private bool ValidateFeaturesClient()
        {
            if (string.IsNullOrEmpty(featuresClientSelected))
            {
                return false;
            }

            return true;
        }

        private bool ValidateTypeId()
        {
            if (string.IsNullOrEmpty(typeIDSelected))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts only decimal digits, 4 to 21 characters long: "1234" passes, while "123" and
        /// "12-34" fail. Any exception during the check counts as invalid.
        /// </summary>
        private bool ValidateId()
        {
            try
            {
                if (string.IsNullOrEmpty(document.Text) ||
                !System.Text.RegularExpressions.Regex.IsMatch(document.Text, @"^\d+$") ||
                document.Text.Length < 4 ||
                document.Text.Length > 21)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the charge request and posts it to the gateway URL. A result counts as success
        /// only when the response is non-null and its trimmed, upper-cased Status equals PENDING.
        /// On success it marks the order prepaid and keeps the response on it. The URL and these
        /// updates use the order field rather than order1; both are the same object when called
        /// from Button_PSE_Clicked.
        /// </summary>
        private async Task<bool> createChargePse(string pseCodeBank, string name_, string userType, string typeId, 
                                                     string Id, double total, Order order1)
        {
            PaymentController paymentController = new PaymentController();

            ChargeRequestPayu chargeRequestPayu = UtilPayment.CreateChargePSE(pseCodeBank, name_, userType, typeId, Id, total,
                                                                               order1);

            ChargeResponse chargeResponsePayu = await paymentController.SendChargePayu(chargeRequestPayu, order.Location.PaymentConfig.PayuConfig.Url);

            if (chargeResponsePayu != null && chargeResponsePayu.Status.Trim().ToUpper().Equals(UtilConstantsPayu.PENDING))
            {
                order.Prepaid = true;
                order.ChargeResponse = chargeResponsePayu;
                return true;
            }

            return false;
        }


    }
}
