/*
 * Represents a card token in both directions: TokenRequest sends it to be tokenized, and
 * CreditCardTokenResponse carries it back in the reply that sendTokenPayu parses.
 */
using System;
namespace cyviDor.Model.Payu
{
    class CreditCardToken
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "payerId")]
        public String PayerId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public String Name { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "identificationNumber")]
        public String IdentificationNumber { get; set; }
        /// <summary>
        /// PaymentMethod, Number, ExpirationDate and SecurityCode are free-form strings that pass
        /// through Newtonsoft unchanged.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "paymentMethod")]
        public String PaymentMethod { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "number")]
        public String Number { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "expirationDate")]
        public String ExpirationDate { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "creditCardTokenId")]
        public String CreditCardTokenId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "securityCode")]
        public String SecurityCode { get; set; }
    }
}
