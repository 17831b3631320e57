/*
 * An order line: a menu entry extended with a quantity, a discount, an item total and free-text
 * instructions. It is built either from raw values or by copying a Menu, and ToJson emits only
 * these order-specific fields.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace cyviDor.Model
{
    public class OrderItem : Menu
    {
        public OrderItem()
        {
        }

        /// <summary>
        /// Passes the menu fields to the base constructor and stores the three amounts as given;
        /// omitted amounts stay null.
        /// </summary>
        public OrderItem(string category = null, string name = null, string description = null, float price = 0, List<Ingredients> ingredient = null, List<Pictures> pictures = null, double? quantity = null, double? discount = null, double? totalItem = null) : base(category, name, description, price, ingredient, pictures)
        {
            Quantity = quantity;
            Discount = discount;
            TotalItem = totalItem;
        }

        /// <summary>
        /// Starts the line at one unit with no discount, so the item total equals the menu price:
        /// for a price of 12.5, Quantity is 1 and TotalItem is 12.5. Pictures are not copied.
        /// </summary>
        public OrderItem(Menu menu)
        {
            Name = menu.Name;
            Description = menu.Description;
            Category = menu.Category;
            Price = menu.Price;
            Ingredients = menu.Ingredients;
            Quantity = 1;
            Discount = 0;
            TotalItem = (double)menu.Price;
        }

        [JsonProperty(PropertyName = "quantity")]
        public double? Quantity { get; set; }

        [JsonProperty(PropertyName = "discount")]
        public double? Discount { get; set; }

        public double TotalAddons { get; set; }

        [JsonProperty(PropertyName = "totalItem")]
        public double? TotalItem { get; set; }

        [JsonProperty(PropertyName = "instructions")]
        public string Instructions { get; set; }


        /// <summary>
        /// Writes only quantity, discount, totalItem and instructions. Inherited menu fields and
        /// TotalAddons are left out, and null values become JSON nulls.
        /// </summary>
        public JObject ToJson()
        {
            var json = new JObject
            {
                new JProperty("quantity", Quantity),
                new JProperty("discount", Discount),
                new JProperty("totalItem", TotalItem),
                new JProperty("instructions", Instructions)
        };

            return json;
        }

    }
}
