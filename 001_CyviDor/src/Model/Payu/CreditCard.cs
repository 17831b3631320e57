/*
 * Holds card number, security code, expiry date and cardholder name as strings under camelCase
 * JSON keys, with no formatting or checks applied.
 */
namespace cyviDor.Model.Payu
{
    class CreditCard
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "number")]
        public string Number { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "securityCode")]
        public string SecurityCode{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "expirationDate")]
        public string ExpirationDate{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name{ get; set; }
    }
}
