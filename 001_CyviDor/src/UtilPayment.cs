/*
 * Builds payment requests for two gateways: Stripe card tokens are created directly through the
 * Stripe library, while the PayU methods only assemble request objects (token, bank list, PSE
 * charge, card charge) from the payment configuration and return them unsent. Both charge builders
 * follow the same path: merchant credentials, an order with a reference code and an MD5 signature
 * over key, merchant id, reference, amount and currency, then payer data, gateway extras and the
 * local IP. Test mode, read from PayuConfig.Test, swaps names or prefixes descriptions and is
 * echoed as a lowercase Test string. PaymentType and PaymentTypeText handle payment-type codes and
 * their display labels.
 */
using System;
using System.Linq;
using System.Text;
using cyviDor.Model;
using Stripe;
using System.Net;
using cyviDor.Model.Payu;
using System.IO;
using System.Net.Http.Headers;
using cyviDor.Util;
using System.Net.Http;
using albeVik.Model;
using cyviDor.Resources;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace cyviDor
{
    /// <summary>
    /// Holds no state; every method except the first CreateToken is static, so callers need an
    /// instance only for the overload that takes the Stripe key as a parameter.
    /// </summary>
    class UtilPayment
    {

        /*Create token stripe*/
        public string CreateToken(string cardNumber, long cardExpMonth, long cardExpYear, string cardCVC, string zipCode, string pkStripe)
        {
            // StripeConfiguration.ApiKey is a process-wide static setting, so this assignment must
            // come before TokenService.Create and also changes the key used by any later Stripe
            // call until it is set again.
            StripeConfiguration.ApiKey = pkStripe;


            var tokenOptions = new TokenCreateOptions
            {
                Card = new CreditCardOptions
                {
                    Number = cardNumber,
                    ExpYear = cardExpYear,
                    ExpMonth = cardExpMonth,
                    Cvc = cardCVC,
                    AddressZip = zipCode

                }
            };
            var tokenService = new TokenService();
            // Sends the card data to Stripe over the network; on a declined or invalid card the
            // library throws a StripeException, which is not caught here and reaches the caller.
            Token stripeToken = tokenService.Create(tokenOptions);          
           
            // Only the token id string is returned; the card details themselves are not kept.
            return stripeToken.Id;
        }

        /// <summary>
        /// Same request as the instance overload, but the key comes from
        /// UtilConstants.PAYMENT_API_KEY, so it overwrites whatever key the instance overload last
        /// set globally.
        /// </summary>
        public static string CreateToken(string cardNumber, long cardExpMonth, long cardExpYear, string cardCVC, string zipCode)
        {
            StripeConfiguration.ApiKey = UtilConstants.PAYMENT_API_KEY;


            var tokenOptions = new TokenCreateOptions
            {
                Card = new CreditCardOptions
                {
                    Number = cardNumber,
                    ExpYear = cardExpYear,
                    ExpMonth = cardExpMonth,
                    Cvc = cardCVC,
                    AddressZip = zipCode

                }
            };
            var tokenService = new TokenService();
            Token stripeToken = tokenService.Create(tokenOptions);

            return stripeToken.Id;
        }


      

        /*Create token payu*/
        public static Model.Payu.TokenRequest CreateTokenPayu(string cardNumber, long cardExpMonth, long cardExpYear, string cardCVC, string idNumber, string name, PaymentConfig config)
        {
            // Only assembles a PayU card-tokenization request from the arguments and
            // config.PayuConfig credentials; nothing is sent, and config and its PayuConfig must
            // be non-null.
            Model.Payu.TokenRequest token = new Model.Payu.TokenRequest();
            token.Language = UtilConstantsPayu.LANGUAGE;
            token.Command = UtilConstantsPayu.COMMAND;

            Model.Payu.Merchant merchant = new Model.Payu.Merchant();
            merchant.ApiKey = config.PayuConfig.ApiKey;
            merchant.ApiLogin = config.PayuConfig.ApiLogin;

            token.Merchant = merchant;

            CreditCardToken ccToken = new CreditCardToken();
            // The identification number fills both PayerId and IdentificationNumber.
            ccToken.PayerId = idNumber;
            // In test mode the holder name argument is discarded and UtilConstantsPayu.APPROVED is
            // used instead, before it is copied into the token.
            if (config.PayuConfig.Test)
                name = UtilConstantsPayu.APPROVED;

            ccToken.Name = name;
            ccToken.IdentificationNumber = idNumber;
            ccToken.Number = cardNumber;
            // Brand comes from the number's pattern; an unrecognised or null number leaves
            // PaymentMethod as an empty string.
            ccToken.PaymentMethod = getTypeCard(cardNumber);
            ccToken.SecurityCode = cardCVC;
            // Only the first two digits of the current year are used, as a century prefix for
            // cardExpYear, which is appended as written.
            string year = DateTime.Now.Year.ToString();

            string month = cardExpMonth.ToString();

            // Pads single-digit months, so 3 becomes 03 while 11 stays 11.
            if (month.Length == 1)
                month = "0" + month;

            // The result is century digits, cardExpYear, a slash and the month; century 20,
            // cardExpYear 31 and month 9 give 2031/09.
            ccToken.ExpirationDate = year.Substring(0, 2) + cardExpYear.ToString() + "/" + month;

            token.CreditCardToken = ccToken;

            return token;


        }

        /// <summary>
        /// Classifies a card number by its leading digits and length, testing Mastercard, Visa,
        /// Diners and Amex in that order and returning the first match's constant; the whole string
        /// must be digits, so spaces or dashes make every pattern fail.
        /// </summary>
        private static string getTypeCard(String CCNumber)
        {
            // Mastercard: a 51 to 55 prefix, or a prefix in the 2221 to 2720 range, followed by a
            // minimum rather than exact count of further digits, so any length from seven digits
            // up matches.
            if (CCNumber != null && Regex.IsMatch(CCNumber, "^(5[1-5][0-9]{5,}|222[1-9][0-9]{3,}|22[3-9][0-9]{4,}|2[3-6][0-9]{5,}|27[01][0-9]{4,}|2720[0-9]{3,})$"))
                return UtilConstantsPayu.MASTERCARD;

            // Visa: a 4 followed by 12 or 15 more digits, i.e. 13 or 16 digits in total.
            if (CCNumber != null && Regex.IsMatch(CCNumber, "^4[0-9]{12}(?:[0-9]{3})?$"))
                return UtilConstantsPayu.VISA;

            // Diners: a 300 to 305, 36 or 38 prefix, 14 digits in total.
            if (CCNumber != null && Regex.IsMatch(CCNumber, "^3(?:0[0-5]|[68][0-9])[0-9]{11}$"))
                return UtilConstantsPayu.DINERS;

            // Amex: 34 or 37 followed by 13 digits, 15 in total.
            if (CCNumber != null && Regex.IsMatch(CCNumber, "^3[47][0-9]{13}$"))
                return UtilConstantsPayu.AMEX;

            // Null or unmatched numbers fall through to an empty string, which becomes the payment
            // method.
            return "";
        }

        /// <summary>
        /// Builds the PayU bank-list request for PSE; credentials and the test flag come from
        /// order.Location.PaymentConfig.PayuConfig, so that whole chain must be non-null.
        /// </summary>
        public static BankRequestPayu CreateBanksPayu(Order order)
        {
            BankRequestPayu request = new BankRequestPayu();
            request.Language = UtilConstantsPayu.LANGUAGE;
            request.Command = UtilConstantsPayu.COMMAND_BANKS;
            Model.Payu.Merchant merchant = new Model.Payu.Merchant();
            merchant.ApiKey = order.Location.PaymentConfig.PayuConfig.ApiKey;
            merchant.ApiLogin = order.Location.PaymentConfig.PayuConfig.ApiLogin;
            request.Merchant = merchant;
            // bool.ToString gives True or False, lowered here to true or false for the request.
            request.Test = order.Location.PaymentConfig.PayuConfig.Test.ToString().ToLower();
            BankListInformation information = new BankListInformation();
            information.PaymentMethod = UtilConstantsPayu.PAYMENT_METHOD_PSE;
            information.PaymentCountry = UtilConstantsPayu.PAYMENT_COUNTRY;
            request.BankListInformation = information;
            return request;
        }

        /// <summary>
        /// Builds a PSE bank-transfer charge for the given amount; name_ becomes the payer name,
        /// pseCode_ the financial institution code, and userType_, typeId_ and Id_ go into the
        /// extra parameters. The order must carry Location.PaymentConfig.PayuConfig and User.
        /// </summary>
        public static ChargeRequestPayu CreateChargePSE(string pseCode_, string name_, string userType_, string typeId_, string Id_, double amount, Order order)
        {
            ChargeRequestPayu request = new ChargeRequestPayu();

            request.Language = UtilConstantsPayu.LANGUAGE;
            request.Command = UtilConstantsPayu.COMMAND_PAY;
            Model.Payu.Merchant merchant = new Model.Payu.Merchant();
            merchant.ApiKey = order.Location.PaymentConfig.PayuConfig.ApiKey;
            merchant.ApiLogin = order.Location.PaymentConfig.PayuConfig.ApiLogin;
            request.Merchant = merchant;

            Model.Payu.Transaction transaction = new Model.Payu.Transaction();
            OrderPayu orderPayu = new OrderPayu();
            orderPayu.AccountId = order.Location.PaymentConfig.PayuConfig.AccountId;
            // The reference joins the REFERENCE_CODE constant, the current time in the device
            // culture's format and a 32-hex-digit GUID without dashes, so each call's reference
            // differs; it is built before the signature because the signature includes it.
            orderPayu.ReferenceCode = UtilConstantsPayu.REFERENCE_CODE + "_" + DateTime.Now.ToString() + "_" + Guid.NewGuid().ToString("N");
            orderPayu.Description = UtilConstantsPayu.DESCRIPTION_ORDER_PAYU;
            if (order.Location.PaymentConfig.PayuConfig.Test)
                orderPayu.Description = UtilConstantsPayu.PSE + orderPayu.Description;
            orderPayu.Language = UtilConstantsPayu.LANGUAGE;

            AdditionalValues additionalValues = new AdditionalValues();
            TxValue txValue = new TxValue();
            // Formatted with the invariant culture so 12.5 becomes 12.5 rather than 12,5 on a
            // device whose culture uses a decimal comma; the same string goes into the signature,
            // so the two always agree.
            txValue.Value = amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            txValue.Currency = UtilConstantsPayu.CURRENCY;
            additionalValues.TxValue = txValue;
            orderPayu.AdditionalValues = additionalValues;
            // The signature is the uppercase hex MD5 of API key, merchant id, reference, amount
            // and currency joined by the PRIME separator; changing any of these after this line
            // would leave it stale.
            orderPayu.Signature = CadToMD5(merchant.ApiKey + UtilConstantsPayu.PRIME + order.Location.PaymentConfig.PayuConfig.MerchantId + UtilConstantsPayu.PRIME + orderPayu.ReferenceCode + UtilConstantsPayu.PRIME + txValue.Value + UtilConstantsPayu.PRIME + txValue.Currency);
            orderPayu.NotifyUrl = UtilConstantsPayu.NOTIFY_URL;
            Buyer buyer = new Buyer();
            buyer.EmailAddress = order.User.Email;
            orderPayu.Buyer = buyer;

            transaction.Order = orderPayu;

            Model.Payu.Payer payer = new Model.Payu.Payer();
            // Payer name comes from name_ as given; there is no test-mode override of it here,
            // unlike the card charge.
            payer.FullName = name_;
            payer.EmailAddress = order.User.Email;
            payer.ContactPhone = order.User.Phone;
            transaction.Payer = payer;

            /*Parametes extra payu*/
            ExtraParameters extraParameters = new ExtraParameters();
            // pseCode_, userType_, typeId_ and Id_ are carried only in ExtraParameters, the last
            // two as PSE_REFERENCE2 and PSE_REFERENCE3.
            extraParameters.RESPONSE_URL = UtilConstantsPayu.RESPONSE_URL;
            extraParameters.PSE_REFERENCE1 = UtilConstantsPayu.PSE_REFERENCE1;
            extraParameters.FINANCIAL_INSTITUTION_CODE = pseCode_;
            extraParameters.USER_TYPE = userType_;
            extraParameters.PSE_REFERENCE2 = typeId_;
            extraParameters.PSE_REFERENCE3 = Id_;
            transaction.ExtraParameters = extraParameters;
            transaction.Type = UtilConstantsPayu.AUTHORIZATION_AND_CAPTURE;

            transaction.PaymentMethod = UtilConstantsPayu.PAYMENT_METHOD_PSE;
            transaction.PaymentCountry = UtilConstantsPayu.PAYMENT_COUNTRY;

            // Takes the first address DNS resolves for this host name, which may be IPv4 or IPv6;
            // if none is returned, IpAddress stays null, and a resolution failure throws.
            var locahost = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault();
            transaction.IpAddress = locahost?.ToString();
            request.Transaction = transaction;
            request.Test = order.Location.PaymentConfig.PayuConfig.Test.ToString().ToLower();
            return request;
        }

        /// <summary>
        /// Builds a PayU card charge from a tokenization response: card data, brand and
        /// identification number come from token.CreditCardToken, while contact and address data
        /// come from order.User and order.Delivery.Address, all of which must be non-null.
        /// </summary>
        public static ChargeRequestPayu CreateChargePayu(double amount, Order order, CreditCardTokenResponse token)
        {
            ChargeRequestPayu request = new ChargeRequestPayu();


            // Holder name defaults to first and last name joined by a space; test mode replaces it
            // with APPROVED for both buyer and payer.
            string fullName = order.User.FirstName + " " + order.User.LastName;
            if (order.Location.PaymentConfig.PayuConfig.Test)
                fullName = UtilConstantsPayu.APPROVED;

            request.Language =UtilConstantsPayu.LANGUAGE;
            request.Command = UtilConstantsPayu.COMMAND_PAY;
            Model.Payu.Merchant merchant = new Model.Payu.Merchant();
            merchant.ApiKey = order.Location.PaymentConfig.PayuConfig.ApiKey ;
            merchant.ApiLogin = order.Location.PaymentConfig.PayuConfig.ApiLogin;
            request.Merchant = merchant;

            Model.Payu.Transaction transaction = new Model.Payu.Transaction();
            OrderPayu orderPayu = new OrderPayu();
            orderPayu.AccountId = order.Location.PaymentConfig.PayuConfig.AccountId;
            // The reference is REFERENCE_CODE, the token's identification number and the
            // culture-formatted current time, with no separator between the constant and the id;
            // it feeds the signature below.
            orderPayu.ReferenceCode = UtilConstantsPayu.REFERENCE_CODE+token.CreditCardToken.IdentificationNumber.ToString() + "_" + DateTime.Now.ToString();
            // Description ends with the card brand from the token, and in test mode is further
            // prefixed with the PPS constant.
            orderPayu.Description = UtilConstantsPayu.DESCRIPTION_ORDER_PAYU +token.CreditCardToken.PaymentMethod;
            if (order.Location.PaymentConfig.PayuConfig.Test)
                orderPayu.Description =UtilConstantsPayu.PPS+ orderPayu.Description;
            orderPayu.Language = UtilConstantsPayu.LANGUAGE;

            AdditionalValues additionalValues = new AdditionalValues();
            TxValue txValue = new TxValue();
            txValue.Value = amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            txValue.Currency =UtilConstantsPayu.CURRENCY;
            additionalValues.TxValue = txValue;
            orderPayu.AdditionalValues = additionalValues;
            // Same signature scheme as the PSE charge, so the amount string formatted above must
            // match what PayU receives.
            orderPayu.Signature = CadToMD5(merchant.ApiKey + UtilConstantsPayu.PRIME + order.Location.PaymentConfig.PayuConfig.MerchantId +UtilConstantsPayu.PRIME+ orderPayu.ReferenceCode + UtilConstantsPayu.PRIME + txValue.Value +UtilConstantsPayu.PRIME + txValue.Currency);
  
            /*Buyer information*/
            Model.Payu.Buyer buyer = new Model.Payu.Buyer();
            // The token's identification number serves as merchant buyer id and DNI for the buyer,
            // and likewise for the payer below.
            buyer.MerchantBuyerId = token.CreditCardToken.IdentificationNumber;
            buyer.FullName = fullName;
            buyer.EmailAddress = order.User.Email;
            buyer.ContactPhone = order.User.Phone;
            buyer.DniNumber = token.CreditCardToken.IdentificationNumber;
            // One ShippingAddress instance is shared by buyer and order, so a change to it after
            // this method shows in both places.
            ShippingAddress shippingAddress = new ShippingAddress();
            shippingAddress.Street1 = order.Delivery.Address.FormattedAddress;
            shippingAddress.Street2 = order.Delivery.Address.Indications;
            shippingAddress.City = order.Delivery.Address.Locality;
            shippingAddress.State = order.Delivery.Address.Area;
            shippingAddress.Country =UtilConstantsPayu.PAYMENT_COUNTRY;
            shippingAddress.PostalCode = order.Delivery.Address.PostalCode;
            shippingAddress.Phone = order.User.Phone;
            buyer.ShippingAddress = shippingAddress;
            orderPayu.Buyer = buyer;
            orderPayu.ShippingAddress = shippingAddress;
            transaction.Order = orderPayu;

            /*Payer information*/
            Model.Payu.Payer payer = new Model.Payu.Payer();
            payer.MerchantPayerId = token.CreditCardToken.IdentificationNumber;
            payer.FullName = fullName;
            payer.EmailAddress = order.User.Email;
            payer.ContactPhone = order.User.Phone;
            payer.DniNumber = token.CreditCardToken.IdentificationNumber;
            // Billing address is a separate object filled with the same delivery address and phone
            // values.
            BillingAddress billingAddress = new BillingAddress();
            billingAddress.Street1 = order.Delivery.Address.FormattedAddress;
            billingAddress.Street2 = order.Delivery.Address.Indications;
            billingAddress.City = order.Delivery.Address.Locality;
            billingAddress.State = order.Delivery.Address.Area;
            billingAddress.Country = UtilConstantsPayu.PAYMENT_COUNTRY;
            billingAddress.PostalCode = order.Delivery.Address.PostalCode;
            billingAddress.Phone = order.User.Phone;
            payer.BillingAddress = billingAddress;
            transaction.Payer = payer;

            // Number, security code and expiration date are copied from the token response, so the
            // charge carries the full card details alongside the token fields.
            CreditCard creditCard = new CreditCard();
            creditCard.Name = token.CreditCardToken.Name;
            creditCard.Number = token.CreditCardToken.Number;
            creditCard.SecurityCode = token.CreditCardToken.SecurityCode;
            creditCard.ExpirationDate = token.CreditCardToken.ExpirationDate;
            transaction.CreditCard = creditCard;

            ExtraParameters extraParameters = new ExtraParameters();
            // The installment count is always the INSTALLMENTS_NUMBER constant; callers cannot
            // choose it.
            extraParameters.INSTALLMENTS_NUMBER =UtilConstantsPayu.INSTALLMENTS_NUMBER;
            transaction.ExtraParameters = extraParameters;
            transaction.Type = UtilConstantsPayu.AUTHORIZATION_AND_CAPTURE;

            // Payment method comes from the token response rather than from getTypeCard.
            transaction.PaymentMethod = token.CreditCardToken.PaymentMethod;
            transaction.PaymentCountry = UtilConstantsPayu.PAYMENT_COUNTRY;

            var locahost = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault();
            transaction.IpAddress = locahost?.ToString();
            request.Transaction = transaction;
            request.Test = order.Location.PaymentConfig.PayuConfig.Test.ToString().ToLower();

            return request;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of source with MD5 and returns the 16-byte digest as 32 uppercase
        /// hex characters; BitConverter writes the pairs separated by dashes, which are stripped.
        /// </summary>
        private static string CadToMD5(string source)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                // Convertir la cadena de entrada en una matriz de bytes y calcular el hash.
                byte[] data = Encoding.UTF8.GetBytes(source);

                // Devuelve la representación hexadecimal.
                return BitConverter.ToString(md5Hash.ComputeHash(data)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Picks one code by precedence credit card, then dataphone, then PSE, defaulting to cash;
        /// the result is CASH whenever the other three flags are false, whatever cash holds, and
        /// pse plus dataphone gives DATAPHONE.
        /// </summary>
        public static string PaymentType(bool creditCard, bool pse, bool cash, bool dataphone)
        {
            string paymentType = UtilConstantsPayu.CASH;

            if (creditCard)
                paymentType = UtilConstantsPayu.CREDITCARD;
            else if (dataphone)
                paymentType = UtilConstantsPayu.DATAPHONE;
            else if (pse)
                paymentType = UtilConstantsPayu.PSE;


            return paymentType;
        }

        /// <summary>
        /// Maps the literal codes CS, CC, DP, PR, PSE and TF to localized labels; matching is
        /// case-sensitive, and any other value, including null, returns null.
        /// </summary>
        public static string PaymentTypeText(string paymentType)
        {
            switch (paymentType)
            {
                case "CS":
                    return AppResources.LbPaymentTypeCash;
                case "CC":
                    return AppResources.LbPaymentTypeCreditCard;
                case "DP":
                    return AppResources.LbPaymentTypeDataphone;
                case "PR":
                    return AppResources.LbPaymentTypePayRestaurant;
                case "PSE":
                    return AppResources.LbPaymentTypePse;
                case "TF":
                    return AppResources.LbPaymentPayTransfer;
            }

            return null;

        }



    }
}
