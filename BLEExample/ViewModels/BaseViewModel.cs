/*
 * Gives the view models property-change plumbing. Each setter goes through SetProperty, which
 * stores a new value and raises PropertyChanged only when it differs from the old one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BLEExample.ViewModels {
        public class BaseViewModel : INotifyPropertyChanged {
            private bool isBusy = false;

            public bool IsBusy {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
            }

            private string title= string.Empty;
            public string Title {
                get { return title; }
                set { SetProperty(ref title, value); }
            }

            /// <summary>
            /// Returns false and raises nothing for an equal value, such as setting Title to its
            /// current text. Otherwise onChanged runs before the event.
            /// </summary>
            protected bool SetProperty<T>(ref T backingStore, T value,  [CallerMemberName] string propertyName = "", Action onChanged = null) {
                if (EqualityComparer<T>.Default.Equals(backingStore, value))
                    return false;

                backingStore = value;
                onChanged?.Invoke();
                OnPropertyChanged(propertyName);
                return true;
            }

            #region INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;
             protected void OnPropertyChanged([CallerMemberName] string propertyName = "") {
                // Copying the handler to a local lets the null check and the call use the same
                // delegate.
                var changed = PropertyChanged;
                if (changed == null)
                    return;

                changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
    }
}
