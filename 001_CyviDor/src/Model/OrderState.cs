/*
 * A bindable group of orders labelled by a state string. The collection raises change
 * notifications for its orders, and a property notification fires when State changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace cyviDor.Model
{
    class OrderState : ObservableCollection<Order>, INotifyPropertyChanged
    {
        private string state;

        public string State
        {
            get { return state; }
            set
            {
                // An ordinal comparison skips the notification when the value is unchanged, so
                // setting the same string twice raises only one event.
                if (string.Equals(state, value, StringComparison.Ordinal))
                    return;

                state = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(State)));
            }
        }

        /// <summary>
        /// Returns this same instance, so bindings can reach the group's orders through a named
        /// property.
        /// </summary>
        public ObservableCollection<Order> Orders => this;

        public OrderState(string state)
        {
            State = state;
        }
    }
}
