/*
 * Holds the reply that sendTokenPayu deserializes: a code, an error text, the CreditCardToken and
 * a transactionResponse value.
 */
namespace cyviDor.Model.Payu
{
    class CreditCardTokenResponse
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "creditCardToken")]
        public CreditCardToken CreditCardToken { get; set; }

        /// <summary>
        /// Here transactionResponse binds to a plain string, unlike the object type used in
        /// ChargeResponsePayu.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "transactionResponse")]
        public string TransactionResponse { get; set; }
    }
}
