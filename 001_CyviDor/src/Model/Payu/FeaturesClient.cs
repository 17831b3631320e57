/*
 * Public id and name string pair, with no serialization attributes.
 */
namespace cyviDor.Model.Payu
{
    public class FeaturesClient
    {
        public string id { get; set; }
        public string name { get; set; }

    }
}
