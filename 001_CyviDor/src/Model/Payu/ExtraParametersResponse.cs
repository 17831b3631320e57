/*
 * Carries two string values read or written under the upper-case keys named in its JsonProperty
 * attributes.
 */
namespace cyviDor.Model.Payu
{
    class ExtraParametersResponse
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "BANK_REFERENCED_CODE")]
        public string BANK_REFERENCED_CODE { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "BANK_URL")]
        public string BANK_URL { get; set; }

    }
}
