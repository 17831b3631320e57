/*
 * Models the charge body that SendChargePayu posts: language, command, merchant credentials, the
 * Transaction details and a test flag.
 */
namespace cyviDor.Model.Payu
{
    class ChargeRequestPayu
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "command")]
        public string Command { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "merchant")]
        public Merchant Merchant { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "transaction")]
        public Transaction Transaction { get; set; }

        /// <summary>
        /// Test is a string, so the flag is sent as quoted text.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "test")]
        public string Test { get; set; }

    }
}
