/*
 * Wraps one string whose replacement through showStr raises PropertyChanged, so bound views
 * refresh.
 */
using System.ComponentModel;

namespace WpfApp1
{
    class SearchTxtInfo : INotifyPropertyChanged
    {
        string str;
        public SearchTxtInfo(string _str)
        {
            str = _str;
        }

        public string showStr
        {
            get { return str; }
            set
            {
                str = value;
                // The name passed must match the property name exactly, or bindings ignore the
                // change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("showStr"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
