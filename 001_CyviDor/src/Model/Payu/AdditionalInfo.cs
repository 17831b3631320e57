/*
 * Extra details from a PayU transaction response, such as payment network, rejection type, network
 * message, card type and transaction type. Each is a string bound to its camel-case key, and the
 * class is internal because it has no access modifier.
 */
using Newtonsoft.Json;

namespace cyviDor.Model.Payu
{
    class AdditionalInfo
    {
        [JsonProperty(PropertyName = "paymentNetwork")]
        public string PaymentNetwork { get; set; }

        [JsonProperty(PropertyName = "rejectionType")]
        public string RejectionType { get; set; }

        [JsonProperty(PropertyName = "responseNetworkMessage")]
        public string ResponseNetworkMessage { get; set; }

        [JsonProperty(PropertyName = "travelAgencyAuthorizationCode")]
        public string TravelAgencyAuthorizationCode { get; set; }

        [JsonProperty(PropertyName = "cardType")]
        public string CardType { get; set; }

        [JsonProperty(PropertyName = "transactionType")]
        public string TransactionType { get; set; }
    }
}
