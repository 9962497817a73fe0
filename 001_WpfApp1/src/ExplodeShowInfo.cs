/*
 * Pairs a file path with a display name and a selection flag, and raises PropertyChanged whenever
 * either property's setter runs so bound views refresh.
 */
namespace WpfApp1
{
    class ExplodeShowInfo : System.ComponentModel.INotifyPropertyChanged
    {
        string name;
        /// <summary>
        /// A plain field: writing it raises no change event and does not update the name.
        /// </summary>
        public string path;
        bool isSel;

        public ExplodeShowInfo(string _path, bool _isSel)
        {
            path = _path;
            isSel = _isSel;
            // For example, "dir/report.txt" gives the name "report".
            name = System.IO.Path.GetFileNameWithoutExtension(_path);
        }

        public string ShowStr
        {
            get => name;
            set {
                name = value;
                // The event string must match the property name, or bindings ignore the change.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ShowStr"));
            }
        }

        public bool IsSel
        {
            get => isSel;
            set
            {
                isSel = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsSel"));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
