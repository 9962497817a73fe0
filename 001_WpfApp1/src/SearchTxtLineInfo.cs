/*
 * Pairs a string with an integer line and raises PropertyChanged whenever either is set through
 * its property, so bound views pick up each change.
 */
using System.ComponentModel;


namespace WpfApp1
{
    internal class SearchTxtLineInfo : INotifyPropertyChanged
    {
        string str; int line;

        /// <summary>
        /// The constructor writes the fields directly, so no change notification fires during
        /// creation.
        /// </summary>
        public SearchTxtLineInfo (string _str, int _line)
        {
            str = _str;
            line = _line;
        }

        public string showStr
        {
            get { return str; }
            set
            {
                str = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("showStr"));
            }
        }

        public int Line 
        {
            get { return line; }
            set { 
                line = value; 
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Line")); 
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
