/*
 * Base for view models: derived setters call SetProperty, which stores a value and raises
 * PropertyChanged only when it differs, while OnPropertyChanged raises the event directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zenmedex
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        //INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            //if property changed
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            // Equal values leave the field untouched, raise nothing and return false.
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                // The local copy keeps the handler from becoming null between the check and the
                // call.
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }

                return true;
            }

            return false;
        }
    }
}
