/*
 * Wraps a BankListResponse under the JSON key bankListResponse.
 */
namespace cyviDor.Model.Payu
{
    class BankResponsePayu
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "bankListResponse")]
        public BankListResponse BankListResponse { get; set; }

    }
}
