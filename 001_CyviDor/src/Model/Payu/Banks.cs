/*
 * Wraps a single Bank under the JSON key bank.
 */
namespace cyviDor.Model.Payu
{
    class Banks
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "bank")]
        public Bank Bank { get; set; }

    }
}
