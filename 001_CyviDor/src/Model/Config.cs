using System.Collections.Generic;
using Newtonsoft.Json;

namespace cyviDor.Model
{
    /// <summary>
    /// JSON keys are fixed by the attributes, so renaming a property, such as the lowercase ones,
    /// leaves the wire format unchanged.
    /// </summary>
    public class Config
    {
        [JsonProperty("client")]
        public Client Client { get; set; }

        [JsonProperty("rewards")]
        public Rewards Rewards { get; set; }

        [JsonProperty("configDelivery")]
        public ConfigDelivery ConfigDelivery { get; set; }

        [JsonProperty("orderEnabled")]
        public bool orderEnabled { get; set; }

        [JsonProperty("orderTime")]
        public int orderTime { get; set; }

        [JsonProperty("orderTax")]
        public double orderTax { get; set; }

        [JsonProperty("orderFeeEnabled")]
        public bool OrderFeeEnabled { get; set; }

        [JsonProperty("orderFee")]
        public double orderFee { get; set; }

        [JsonProperty("addTipEnabled")]
        public bool AddTipEnabled { get; set; }

        [JsonProperty("listTips")]
        public List<double> ListTips { get; set; }

        [JsonProperty("payCreditCardEnabled")]
        public bool PayCreditCardEnabled { get; set; }

        [JsonProperty("minPayValue")]
        public double MinPayValue { get; set; }

        [JsonProperty("minPayValueCreditCard")]
        public double MinPayValueCreditCard { get; set; }

        [JsonProperty("idNumberEnabled")]
        public bool IdNumberEnabled { get; set; }

        [JsonProperty("buttonGoogleEnabled")]
        public bool ButtonGoogleEnabled { get; set; }

        [JsonProperty("buttonFacebookEnabled")]
        public bool ButtonFacebookEnabled { get; set; }

        [JsonProperty("buttonAppleEnabled")]
        public bool ButtonAppleEnabled { get; set; }

        [JsonProperty("updateAutomaticAppEnabled")]
        public bool UpdateAutomaticAppEnabled { get; set; }

        /// <summary>
        /// System is not imported in this file, so Version here is not System.Version.
        /// </summary>
        [JsonProperty("listVersion")]
        public List<Version> ListVersion { get; set; }
    }
}
