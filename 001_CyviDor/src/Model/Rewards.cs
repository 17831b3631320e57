/*
 * Rewards program settings: on/off flags for rewards and for a welcome bonus, integer settings
 * relating points to money, the welcome points, and a nested RewardsDiscount. Absent integers read
 * as zero and absent flags as false.
 */
using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class Rewards
    {
        public Rewards() { }

        [JsonProperty("rewardsEnabled")]
        public bool RewardsEnabled { get; set; }

        [JsonProperty("pointsConfig")]
        public int PointsConfig { get; set; }

        [JsonProperty("dollarsConfig")]
        public int DollarsConfig { get; set; }

        [JsonProperty("pointsDollarsConfig")]
        public int PointsDollarsConfig { get; set; }

        [JsonProperty("dollarsPointsConfig")]
        public int DollarsPointsConfig { get; set; }

        [JsonProperty("discount")]
        public RewardsDiscount Discount { get; set; }

        [JsonProperty("rewardsWelcomeEnabled")]
        public bool RewardsWelcomeEnabled { get; set; }

        [JsonProperty("pointsWelcome")]
        public int PointsWelcome { get; set; }
    }

    /// <summary>
    /// Sits under the "discount" key of Rewards and holds four integers bound to "value1" through
    /// "value4"; each is zero when its key is absent.
    /// </summary>
    public class RewardsDiscount {
    
        public RewardsDiscount() { }

        [JsonProperty("value1")]
        public int Value1 { get; set; }

        [JsonProperty("value2")]
        public int Value2 { get; set; }

        [JsonProperty("value3")]
        public int Value3 { get; set; }

        [JsonProperty("value4")]
        public int Value4 { get; set; }
    }
}
