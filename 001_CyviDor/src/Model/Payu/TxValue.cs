/*
 * Pairs an amount and a currency code, both strings, so the amount is sent as quoted JSON text.
 */
namespace cyviDor.Model.Payu
{
    class TxValue
    {
           
        [Newtonsoft.Json.JsonProperty(PropertyName = "value")]
        public string Value  { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "currency")]
        public string Currency  { get; set; }

    }
}
