/*
 * Holds one list entry made of an index, a name, a description and two more integer indexes, in a
 * form a data-bound view can watch. Each property setter first stores its value in the backing
 * field and then raises PropertyChanged with the property's own name, so bindings re-read it.
 */
using System.ComponentModel;

namespace WpfApp1
{
    class OffsetListInfo : INotifyPropertyChanged
    {
        private string _name;
        private int _index;
        private string _desc;
        private int _nameIndex;
        private int _descIndex;

        /// <summary>
        /// Arguments come in the order index, name, desc, nameIndex, descIndex. Fields are set
        /// directly, so no change event fires during construction.
        /// </summary>
        public OffsetListInfo(int index,string name, string desc, int nameIndex, int descIndex)
        {
            _name = name;
            _index = index;
            _desc = desc;
            _nameIndex = nameIndex;
            _descIndex = descIndex;
        }
        /// <summary>
        /// Wraps _name. The event string "file_name" must match this property name exactly, or
        /// bound views will not refresh.
        /// </summary>
        public string file_name
        {
            get
            {
                return _name;
            }
            set
            {
                this._name = value;
                
                // The null check skips raising when nothing has subscribed. The setter raises even
                // when the new value equals the old one.
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("file_name"));
                }
            }
        }

        public int FileIndex
        {
            get
            {
                return _index;
            }
            set
            {
                this._index = value;

                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FileIndex"));
                }
            }
        }
        public string FileDesc
        {
            get
            {
                return _desc;
            }
            set
            {
                this._desc = value;

                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FileDesc"));
                }
            }
        }


        public int DescIndex
        {
            get
            {
                return _descIndex;
            }
            set
            {
                this._descIndex = value;

                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DescIndex"));
                }
            }
        }

        public int NameIndex
        {
            get
            {
                return _nameIndex;
            }
            set
            {
                this._nameIndex = value;

                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("NameIndex"));
                }
            }
        }

        /// <summary>
        /// Each setter raises this after writing its field, so a handler reading the property sees
        /// the new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
