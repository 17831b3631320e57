/*
 * Describes the buyer in a Payu order: identifiers, contact details and a nested ShippingAddress,
 * each bound to a camelCase JSON key.
 */
namespace cyviDor.Model.Payu
{
    class Buyer
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "merchantBuyerId")]
        public string MerchantBuyerId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "fullName")]
        public string FullName { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "emailAddress")]
        public string EmailAddress { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "contactPhone")]
        public string ContactPhone { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "dniNumber")]
        public string DniNumber { get; set; }

        /// <summary>
        /// ShippingAddress is a nested object; if it is left null, Newtonsoft by default writes a
        /// JSON null for it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "shippingAddress")]
        public ShippingAddress ShippingAddress { get; set; }

    }
}
