/*
 * Gathers order, payer, card and extra-parameter objects plus payment strings into one object
 * whose JSON keys come from JsonProperty attributes, giving camel-case names for Pascal-case
 * properties.
 */
using System;

namespace cyviDor.Model.Payu
{
    class Transaction
    {

        [Newtonsoft.Json.JsonProperty(PropertyName = "order")]
        public OrderPayu Order { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "payer")]
        public Payer Payer { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "creditCard")]
        public CreditCard CreditCard { get; set; }

        /// <summary>
        /// The nested ExtraParameters members keep upper-case JSON keys, so keys inside this object
        /// differ in casing from this class's own.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "extraParameters")]
        public ExtraParameters ExtraParameters { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "paymentMethod")]
        public string PaymentMethod { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "paymentCountry")]
        public string PaymentCountry { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "ipAddress")]
        public string IpAddress { get; set; }

    }
}
