/*
 * Payment settings read from JSON: one flag per payment method, a fee charge, a Stripe key string
 * with a connected account id, transfer accounts, PayU settings, the order fee and tax, the
 * provider name, and whether payment values are shown. A missing boolean key deserializes as false
 * and a missing number as zero, so an absent method reads as disabled.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class PaymentConfig
    {
        /// <summary>
        /// The member name is lower-case, unlike its siblings, but the attribute still binds it to
        /// "payPseEnabled".
        /// </summary>
        [JsonProperty("payPseEnabled")]
        public bool payPseEnabled { get; set; }

        [JsonProperty("payCreditCardEnabled")]
        public bool PayCreditCardEnabled { get; set; }

        [JsonProperty("payStoreEnabled")]
        public bool PayStoreEnabled { get; set; }

        [JsonProperty("payDataphoneEnabled")]
        public bool PayDataphoneEnabled { get; set; }

        [JsonProperty("payCashEnabled")]
        public bool PayCashEnabled { get; set; }

        [JsonProperty("payTransferEnabled")]
        public bool PayTransferEnabled { get; set; }

        [JsonProperty("feeCharge")]
        public int FeeCharge { get; set; }

        [JsonProperty("pkStripe")]
        public string PkStripe { get; set; }

        [JsonProperty("connectedAccountId")]
        public string ConnectedAccountId { get; set; }

        /// <summary>
        /// Each entry describes one transfer destination; the list is null when the key is absent.
        /// </summary>
        [JsonProperty("paymentsTransfer")]
        public List<PaymentTransfer> PaymentsTransfer { get; set; }

        [JsonProperty("payuConfig")]
        public PayuConfig PayuConfig { get; set; }

        [JsonProperty("orderFee")]
        public double OrderFee { get; set; }

        [JsonProperty("orderTax")]
        public double OrderTax { get; set; }

        [JsonProperty("paymentProvider")]
        public string PaymentProvider { get; set; }

        [JsonProperty("paymentValuesInfo")]
        public bool PaymentValuesInfo { get; set; }

    }
}
