/*
 * Rewards data attached to an order: the points earned by the order, a status string and a
 * discount, each bound to its camel-case key. The parameterless constructor leaves them at 0, null
 * and 0.
 */
using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class OrderRewards
    {
        public OrderRewards() { }

        public OrderRewards(int pointsOrder, string status, double discount)
        {
            PointsOrder = pointsOrder;
            Status = status;
            Discount = discount;
        }

        [JsonProperty("pointsOrder")]
        public int PointsOrder { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("discount")]
        public double Discount { get; set; }
    }
}
