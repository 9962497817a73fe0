/*
 * Holds the settings for one animation entry in fields, and raises PropertyChanged only when
 * FileName is set. The sEffect and bEffect setters keep the raw string and also parse it into an
 * id and a type. Each string is split into entries on '|', and each entry is split on '#'. The
 * first entry whose leading part parses as an integer supplies the values.
 */
using System;
using System.ComponentModel;

namespace WpfApp1
{
    class AnimInfo : INotifyPropertyChanged
    {
        public string name;
        public string FileName { get
            {
                return name;
            }
            set 
            {
                name = value;
                // With no handlers attached, the value is stored but no event is raised.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FileName"));
                }
            }
        }
        private string _sEffect = "";
        public string sEffect
        {
            get
            {
                return _sEffect;
            }
            set
            {
                _sEffect = value;
                // For example, "x|12#3" skips "x", which fails to parse, then sets sEffectId to 12
                // and sEffectType to "3". If no entry parses, both keep their earlier values.
                foreach (string s in _sEffect.Split('|'))
                {
                    var target = s.Split('#');


                    if (int.TryParse(target[0], out Int32 id))
                    {
                        sEffectId = id;
                        if (target.Length > 1)
                        {
                            sEffectType = target[1];
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Stays -1 until a set sEffect contains an entry that parses as an integer.
        /// </summary>
        public int sEffectId = -1;
        public string sEffectType;
        private string _bEffect = "";

        public int bEffectId = -1;
        public string bEffectType = "0";

        public int guangzhu = -1;

        public string stdMode = "";

        public string anicount = "";
        public string anicountType;

        public string sex = "0";
        public string appr;
        public string apprType;

        public string look;

        public string bEffect
        {
            get
            {
                return _bEffect;
            }
            set
            {
                _bEffect = value;
                // This is the same parsing as sEffect. If the matching entry has no '#',
                // bEffectType keeps its prior value, which starts as "0".
                foreach (string s in _bEffect.Split('|'))
                {
                    var target = s.Split('#');

                    if (int.TryParse(target[0], out Int32 id))
                    {
                        bEffectId = id;
                        if (target.Length > 1)
                        {
                            bEffectType = target[1];
                        }
                        break;
                    }
                }
            }
        }

        public AnimInfo(string _name)
        {
            // Assigns the field directly, so construction raises no PropertyChanged.
            this.name = _name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
