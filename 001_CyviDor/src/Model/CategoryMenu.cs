using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace cyviDor.Model
{
    /// <summary>
    /// A category is itself the collection of its menus, so it can act as a group in a grouped
    /// list. MenuItems returns this same instance.
    /// </summary>
    public class CategoryMenu : ObservableCollection<Menu>, INotifyPropertyChanged
    {
        private string category;
        private bool expanded;

        public string Category
        {
            get { return category; }
            set
            {
                // Change notification goes through the collection's own PropertyChanged, and only
                // when the value really changes.
                if (string.Equals(category, value, StringComparison.Ordinal))
                    return;

                category = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Category)));
            }
        }

        public bool Expanded
        {
            get { return expanded; }
            set
            {
                if (expanded == value)
                    return;

                expanded = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Expanded)));
            }
        }

        public ObservableCollection<Menu> MenuItems => this;

        public CategoryMenu(string category, bool expanded = false)
        {
            Category = category;
            Expanded = expanded;
        }
    }
}
