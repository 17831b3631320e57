using Newtonsoft.Json;

namespace cyviDor.Model
{
    /// <summary>
    /// Body for address add and delete calls: the address plus its owner's email.
    /// </summary>
    class AddressRequest
    {
        public AddressRequest(Address address, string email)
        {
            Address = address;
            Email = email;
        }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("address")]
        public Address Address { get; set; }
    }
}
