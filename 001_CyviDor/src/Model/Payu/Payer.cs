/*
 * Describes the payer of a transaction with identifiers, contact details and a nested
 * BillingAddress, each under a camelCase JSON key.
 */
namespace cyviDor.Model.Payu
{
    public class Payer
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "merchantPayerId")]
        public string MerchantPayerId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "fullName")]
        public string FullName { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "emailAddress")]
        public string EmailAddress { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "contactPhone")]
        public string ContactPhone { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "dniNumber")]
        public string DniNumber { get; set; }

        /// <summary>
        /// BillingAddress is the only property here that is not a string.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "billingAddress")]
        public BillingAddress BillingAddress { get; set; }

    }


}
