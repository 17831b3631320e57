using System.ComponentModel;
using Newtonsoft.Json;

namespace cyviDor.Model
{
    public class Ingredients : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("group")]
        public string Group { get; set; }

        [JsonProperty("additionalPrice")]
        public double AdditionalPrice { get; set; }

        [JsonProperty("included")]
        public bool Included { get; set; }

        [JsonProperty("min")]
        public int Min { get; set; }

        [JsonProperty("max")]
        public int Max { get; set; }

        private bool use;

        [JsonProperty("use")]
        public bool Use
        {
            get { return use; }
            set
            {
                if (use == value)
                    return;
                use = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Use)));
            }
        }

        public Ingredients Clone()
        {
            return (Ingredients)MemberwiseClone();
        }
    }
}
