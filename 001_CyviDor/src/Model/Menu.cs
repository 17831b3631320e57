using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class Menu
    {
        public Menu()
        {
            Ingredients = new List<Ingredients>();
            Pictures = new List<Pictures>();
        }

        public Menu(string category = null, string name = null, string description = null, float price = 0, List<Ingredients> ingredients = null, List<Pictures> pictures = null)
        {
            Category = category;
            Name = name;
            Description = description;
            Price = price;
            Ingredients = ingredients ?? new List<Ingredients>();
            Pictures = pictures ?? new List<Pictures>();
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("price")]
        public double Price { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("ingredients")]
        public List<Ingredients> Ingredients { get; set; }

        [JsonProperty("pictures")]
        public List<Pictures> Pictures { get; set; }

        /// <summary>
        /// Copia del plato con sus propios ingredientes, para que elegir opciones no cambie el menú.
        /// </summary>
        public Menu Clone(Menu menu)
        {
            Menu clone = (Menu)menu.MemberwiseClone();
            clone.Ingredients = menu.Ingredients?.Select(i => i.Clone()).ToList() ?? new List<Ingredients>();
            clone.Pictures = menu.Pictures == null ? new List<Pictures>() : new List<Pictures>(menu.Pictures);
            return clone;
        }
    }
}
