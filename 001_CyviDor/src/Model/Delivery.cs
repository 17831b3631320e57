using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class Delivery
    {
        public Delivery()
        {
            Address = new Address();
        }

        [JsonProperty("address")]
        public Address Address { get; set; }
    }
}
