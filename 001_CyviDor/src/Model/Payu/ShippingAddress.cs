/*
 * Maps a shipping address, used by Buyer and OrderPayu, to a JSON object with the same seven
 * string keys as BillingAddress.
 */
namespace cyviDor.Model.Payu
{
    public class ShippingAddress
    {
        /// <summary>
        /// Each value is serialized as set, with no trimming or validation.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "street1")]
        public string Street1{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "street2")]
        public string Street2{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "city")]
        public string City{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "state")]
        public string State{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "country")]
        public string Country{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "postalCode")]
        public string PostalCode{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "phone")]
        public string Phone{ get; set; }

    }


}
