/*
 * Models the order block of a Payu transaction: account, reference, description, language,
 * signature, notification URL, AdditionalValues, buyer and shipping address.
 */
namespace cyviDor.Model.Payu
{
    class OrderPayu
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "referenceCode")]
        public string ReferenceCode { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        /// <summary>
        /// Signature is sent as given, since nothing in this class computes it, so whoever builds
        /// the order must set it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "signature")]
        public string Signature { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "notifyUrl")]
        public string NotifyUrl { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "additionalValues")]
        public AdditionalValues AdditionalValues { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "buyer")]
        public Buyer Buyer { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "shippingAddress")]
        public ShippingAddress ShippingAddress { get; set; }

    }
}
