using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace cyviDor.Model
{
    public class IngredientGroup : ObservableCollection<Ingredients>, INotifyPropertyChanged
    {
        private string group;

        public string Group
        {
            get { return group; }
            set
            {
                if (string.Equals(group, value, StringComparison.Ordinal))
                    return;

                group = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Group)));
            }
        }

        public IngredientGroup(string group)
        {
            Group = group;
        }
    }
}
