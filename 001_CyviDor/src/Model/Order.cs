/*
 * Holds one customer order as it is exchanged in JSON: the user, the ordered items, money amounts
 * (discount, fees, tax, tip and totals), delivery and rewards details, payment data and status
 * flags. Json.NET writes each property under the camel-case key named in its attribute. Properties
 * without an attribute keep their own member name as the key. Nested objects come from other model
 * classes, so a serialized order carries its user, items, delivery and rewards inline.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace cyviDor.Model
{
    public class Order
    {


        /// <summary>
        /// Builds an empty order that is ready for editing. The nested objects are created up
        /// front, so callers can set their fields without null checks. Amounts start at zero,
        /// Complete is false and Status is "InProgress".
        /// </summary>
        public Order()
        {
            User = new User();
            OrderItems = new List<OrderItem>();
            Discount = 0;
            Total = 0;
            Complete = false;
            Status = "InProgress";
            Delivery = new Delivery();
            OrderRewards = new OrderRewards();
        }

        /// <summary>
        /// Each optional argument is stored exactly as given, so an omitted argument leaves its
        /// property null, unlike the parameterless constructor. Only Delivery and OrderRewards are
        /// always created here.
        /// </summary>
        public Order(User user = null, IList<OrderItem> orderItems = null, double? discount = null, double? total = null, DateTime? shipDate = null, string status = null, bool? complete = null)
        {
            User = user;
            OrderItems = orderItems;
            Discount = discount;
            Total = total;
            ShipDate = shipDate;
            Status = status;
            Complete = complete;
            Delivery = new Delivery();
            OrderRewards = new OrderRewards();
        }


        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "orderItems")]
        public IList<OrderItem> OrderItems { get; set; }

        [JsonProperty(PropertyName = "discount")]
        public double? Discount { get; set; }

        [JsonProperty(PropertyName = "total")]
        public double? Total { get; set; }

        [JsonProperty(PropertyName = "shipDate")]
        public DateTime? ShipDate { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "orderInstructions")]
        public string OrderInstructions { get; set; }

        [JsonProperty(PropertyName = "complete")]
        public bool? Complete { get; set; }

        [JsonProperty(PropertyName = "orderDate")]
        public DateTime? orderDate { get; set; }

        /// <summary>
        /// This property has no attribute, so Json.NET writes it under its member name "progress".
        /// </summary>
        public double progress { get; set; }

        [JsonProperty(PropertyName = "fee")]
        public double fee { get; set; }

        [JsonProperty(PropertyName = "deliveryFee")]
        public double deliveryFee { get; set; }

        [JsonProperty(PropertyName = "tax")]
        public double tax { get; set; }

        [JsonProperty(PropertyName = "eta")]
        public int eta { get; set; }

        [JsonProperty(PropertyName = "delivery")]
        public Delivery Delivery { get; set; }

        [JsonProperty(PropertyName = "orderRewards")]
        public OrderRewards OrderRewards { get; set; }
        /// <summary>
        /// Without an attribute, this is serialized under the key "IsVisible".
        /// </summary>
        public bool IsVisible { get; set; }

        [JsonProperty(PropertyName = "prepaid")]
        public bool Prepaid { get; set; }

        /// <summary>
        /// The payment result is read from and written to the "paymentInfo" key, not a key that
        /// matches the property name.
        /// </summary>
        [JsonProperty(PropertyName = "paymentInfo")]
        public ChargeResponse ChargeResponse { get; set; }

        [JsonProperty(PropertyName = "subTotal")]
        public double SubTotal { get; set; }

        [JsonProperty(PropertyName = "tip")]
        public double Tip { get; set; }

        [JsonProperty(PropertyName = "restaurantTotal")]
        public double RestaurantTotal { get; set; }

        [JsonProperty(PropertyName = "location")]
        public Location Location { get; set; }

        [JsonProperty(PropertyName = "orderType")]
        public string OrderType { get; set; }

        [JsonProperty(PropertyName = "orderDevice")]
        public string OrderDevice { get; set; }

        [JsonProperty(PropertyName = "billedFee")]
        public bool BilledFee { get; set; }

        [JsonProperty(PropertyName = "paymentType")]
        public string PaymentType { get; set; }

        [JsonProperty(PropertyName = "coupon")]
        public Coupon Coupon { get; set; }

    }

}
