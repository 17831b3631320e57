/*
 * Holds the transaction block of a Payu charge reply. On success, SendChargePayu copies OrderId
 * into Id, State into Status, ResponseCode into Message and ExtraParameters.BANK_URL into bankUrl.
 * The other fields are filled but not read there.
 */
using System;

namespace cyviDor.Model.Payu
{
    class TransactionResponse
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "orderId")]
        public string OrderId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "transactionId")]
        public string TransactionId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "state")]
        public string State { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "paymentNetworkResponseCode")]
        public string PaymentNetworkResponseCode { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "paymentNetworkResponseErrorMessage")]
        public string PaymentNetworkResponseErrorMessage { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "trazabilityCode")]
        public string TrazabilityCode { get; set; }

        /// <summary>
        /// The JSON key here is "AuthorizationCode" with a capital A, unlike the other camelCase
        /// keys, while the property name is lowercase.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "AuthorizationCode")]
        public string authorizationCode { get; set; }

        /// <summary>
        /// Object-typed properties accept any JSON shape, whether null, text or a nested object, so
        /// callers must check the runtime type before using them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "pendingReason")]
        public Object PendingReason { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "responseCode")]
        public string ResponseCode { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "errorCode")]
        public Object ErrorCode { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "responseMessage")]
        public string ResponseMessage { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "transactionDate")]
        public Object TransactionDate { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "transactionTime")]
        public Object TransactionTime { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "operationDate")]
        public string OperationDate { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "referenceQuestionnaire")]
        public Object ReferenceQuestionnaire { get; set; }

        /// <summary>
        /// SendChargePayu reads BANK_URL from here on success, so a missing ExtraParameters ends in
        /// its catch.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "extraParameters")]
        public ExtraParametersResponse ExtraParameters { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "additionalInfo")]
        public AdditionalInfo AdditionalInfo { get; set; }

    }


}
