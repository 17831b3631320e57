/*
 * Holds a Payu charge reply. SendChargePayu reads TransactionResponse only when Code equals the
 * success constant, and otherwise uses Code and Error.
 */
namespace cyviDor.Model.Payu
{
    class ChargeResponsePayu
    {

        [Newtonsoft.Json.JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "transactionResponse")]
        public TransactionResponse TransactionResponse { get; set; }

    }
}
