/*
 * Models the JSON body posted to fetch the bank list: language, command, merchant credentials, a
 * test flag and the filter in BankListInformation.
 */
namespace cyviDor.Model.Payu
{
    class BankRequestPayu
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "command")]
        public string Command { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "merchant")]
        public Merchant Merchant { get; set; }

        /// <summary>
        /// Test is a string, not a boolean, so its JSON value is quoted.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "test")]
        public string Test{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "bankListInformation")]
        public BankListInformation BankListInformation{ get; set; }

    }
}
