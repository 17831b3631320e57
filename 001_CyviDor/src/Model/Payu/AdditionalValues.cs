/*
 * Wraps the transaction value that is read from the upper-case "TX_VALUE" key.
 */
using Newtonsoft.Json;

namespace cyviDor.Model.Payu
{
    class AdditionalValues
    {
        [JsonProperty(PropertyName = "TX_VALUE")]
        public TxValue TxValue { get; set; }
    }
}
