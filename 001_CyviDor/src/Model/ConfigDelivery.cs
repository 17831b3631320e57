using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class ConfigDelivery
    {
        [JsonProperty("deliveryEnabled")]
        public bool deliveryEnabled { get; set; }

        [JsonProperty("deliveryActive")]
        public bool deliveryActive { get; set; }

        [JsonProperty("deliveryTime")]
        public int deliveryTime { get; set; }

        [JsonProperty("deliveryFree")]
        public bool DeliveryFree { get; set; }

        /// <summary>"FLAT" (solo la base) o "DISTANCE" (base + adicional por unidad después de la distancia base).</summary>
        [JsonProperty("deliveryFeeMethod")]
        public string deliveryFeeMethod { get; set; }

        /// <summary>
        /// With "DISTANCE", e.g. a base of 3, an additional 1, a base distance of 2 and a 5-unit
        /// trip give 3 + (5 − 2) × 1 = 6. With "FLAT" the fee is just the base of 3.
        /// </summary>
        [JsonProperty("deliveryFeeBase")]
        public double deliveryFeeBase { get; set; }

        [JsonProperty("deliveryFeeAdditional")]
        public double deliveryFeeAdditional { get; set; }

        [JsonProperty("deliveryBaseDistanceKm")]
        public double deliveryBaseDistanceKm { get; set; }

        [JsonProperty("deliveryMaxDistanceKm")]
        public double deliveryMaxDistanceKm { get; set; }

        /// <summary>"Miles" o "Kilometers".</summary>
        [JsonProperty("deliveryDistanceUnits")]
        public string DeliveryDistanceUnits { get; set; }
    }
}
