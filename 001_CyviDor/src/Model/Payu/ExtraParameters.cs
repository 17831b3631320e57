/*
 * Holds string values that Newtonsoft.Json reads and writes under fixed upper-case keys, one key
 * per property; Transaction nests an instance under its extraParameters key.
 */
namespace cyviDor.Model.Payu
{
    class ExtraParameters
    {
        
        /// <summary>
        /// Each JsonProperty name matches its property name exactly, so renaming a C# property
        /// leaves its JSON key unchanged.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "INSTALLMENTS_NUMBER")]
        public string INSTALLMENTS_NUMBER { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "RESPONSE_URL")]
        public string RESPONSE_URL { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "PSE_REFERENCE1")]
        public string PSE_REFERENCE1 { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "FINANCIAL_INSTITUTION_CODE")]
        public string FINANCIAL_INSTITUTION_CODE { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "USER_TYPE")]
        public string USER_TYPE { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "PSE_REFERENCE2")]
        public string PSE_REFERENCE2 { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "PSE_REFERENCE3")]
        public string PSE_REFERENCE3 { get; set; }

    }
}
