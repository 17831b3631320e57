/*
 * Holds a single result string, which Json.NET binds by its member name "Result".
 */
namespace cyviDor.Model
{
    class ResultPSE
    {
        public string Result { get; set; }
    }
}
