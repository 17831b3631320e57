/*
 * An observable collection of WaitList items labelled by a state string, which notifies bindings
 * when the string changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace cyviDor.Model
{
    class WaitListState : ObservableCollection<WaitList>, INotifyPropertyChanged
    {
        private string state;

        public string State
        {
            get { return state; }
            set
            {
                // An unchanged value, compared ordinally, raises no event, and constructing with
                // null leaves the field null without raising anything.
                if (string.Equals(state, value, StringComparison.Ordinal))
                    return;

                state = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(State)));
            }
        }

        /// <summary>
        /// Exposes this same instance under a property name for binding.
        /// </summary>
        public ObservableCollection<WaitList> waitListArray => this;

        public WaitListState(string state)
        {
            State = state;
        }
    }
}
