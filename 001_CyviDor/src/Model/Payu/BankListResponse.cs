/*
 * Holds a bank-list reply: the gateway's code, error and banks array, plus Status and Message.
 * SendBankList sets these two itself, to "ERROR" and a fixed text, when the request fails.
 */
using System.Collections.Generic;

namespace cyviDor.Model.Payu
{
    class BankListResponse
    {

        [Newtonsoft.Json.JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "banks")]
        public List<Bank> Banks { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

    }
}
