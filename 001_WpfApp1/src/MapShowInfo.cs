/*
 * Two bindable view-model classes: one pairs a file path with a display name and a selection flag,
 * the other maps an old id to a new id and tracks a min/max range of numbers. Setting ShowStr,
 * IsSel or NewId raises PropertyChanged with that property's name so bound views refresh, while
 * the public fields change silently.
 */
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;

namespace WpfApp1
{
    class MapShowInfo : INotifyPropertyChanged
    {

        private string name;
        public string path;
        private bool isSel;

        public MapShowInfo(string _path)
        {
            path = _path;
            // The display name drops folder and extension, so "maps/level1.map" shows as "level1";
            // later ShowStr writes change only this, never path.
            name = Path.GetFileNameWithoutExtension(_path);
        }

        public MapShowInfo(string _path, bool _isSel)
        {
            path = _path;
            name = Path.GetFileNameWithoutExtension(_path);
            isSel = _isSel;
        }

        public string ShowStr
        {
            set
            {
                name = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowStr"));
            }

            get
            {
                return name;
            }
        }

        public bool IsSel
        {
            set
            {
                isSel = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSel"));
            }


            get
            {
                return isSel;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }


    class MapChangeInfo : INotifyPropertyChanged
    {

        private string name;
        public int oldId;
        private int id;
        public int minNum;
        public int maxNum;

        public MapChangeInfo(int _oldId, int _id, int _num)
        {
            oldId = _oldId;
            id = _id;
            // Both bounds start at the first number, so SetNum widens the range from a single
            // point.
            minNum = _num;
            maxNum = _num;
        }

        /// <summary>
        /// This form leaves oldId, minNum and maxNum at zero.
        /// </summary>
        public MapChangeInfo(string _name, int _id)
        {
            name = _name;
            id = _id;
        }

        /// <summary>
        /// Widens the range by one bound per call: starting at 5, SetNum(8) sets max to 8,
        /// SetNum(3) sets min to 3, and SetNum(6) changes nothing.
        /// </summary>
        public void SetNum(int num)
        {
            if (num > maxNum)
            {
                maxNum = num;
            }
            else if (num < minNum)
            {
                minNum = num;
            }
        }

        public string ShowStr
        {
            set
            {
                name = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowStr"));
            }

            get
            {
                return name;
            }
        }

        public int NewId
        {
            set
            {
                id = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NewId"));
            }
            get
            {
                return id;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
