using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class Coupon
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>Valor a descontar del total de la orden.</summary>
        [JsonProperty("discount")]
        public double Discount { get; set; }
    }
}
