/*
 * Carries the payment method and country that narrow a bank-list request, under camelCase JSON
 * keys.
 */
namespace cyviDor.Model.Payu
{
    class BankListInformation
    {

        [Newtonsoft.Json.JsonProperty(PropertyName = "paymentMethod")]
        public string PaymentMethod{ get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "paymentCountry")]
        public string PaymentCountry { get; set; }


    }
}
