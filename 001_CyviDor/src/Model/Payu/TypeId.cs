/*
 * Holds id and name strings; with no attributes, the JSON keys match these lowercase names.
 */
namespace cyviDor.Model.Payu
{
    class TypeId
    {
        public string id { get; set; }
        public string name { get; set; }

    }
}
