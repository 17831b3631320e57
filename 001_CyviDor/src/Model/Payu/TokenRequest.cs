/*
 * Models the body that sendTokenPayu posts: language, command and merchant credentials, plus the
 * CreditCardToken holding the card details.
 */
namespace cyviDor.Model.Payu
{
    class TokenRequest
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "language")]
        public string Language { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "command")]
        public string Command { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "merchant")]
        public Merchant Merchant { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "creditCardToken")]
        public CreditCardToken CreditCardToken { get; set; }

    }
}
