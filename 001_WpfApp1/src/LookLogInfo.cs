/*
 * Holds a display name that raises PropertyChanged when reassigned, plus a public path field that
 * raises no notification.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace WpfApp1
{
    class LookLogInfo : INotifyPropertyChanged
    {
        private String name;
        public string path;

        public event PropertyChangedEventHandler PropertyChanged;

        public LookLogInfo(String _name)
        {
            name = _name;
        }

        public string Name
        {
            get { return this.name; }
            // Notifies even when the value is unchanged.
            set { this.name = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); }
        }

    }
}
