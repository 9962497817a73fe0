/*
 * Holds one task's text record and exposes its file name and a title taken from desc1 as bindable
 * properties. The constructor copies its arguments and then builds the title, and both properties
 * raise PropertyChanged on set so that bound views refresh.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace WpfApp1
{
    class TaskInfo : INotifyPropertyChanged
    {
        public string name;
        public int index;

        public string desc1;
        public string desc2;
        public string desc3;
        public string desc4;

        public string order;

        public string title;

        public string sfxStr;

        public TaskInfo(int _index, string _name, string _desc1, string _desc2, string _desc3, string _desc4, string _order, string _sfxStr)
        {
            name = _name;
            index = _index;

            desc1 = _desc1;
            desc2 = _desc2;
            desc3 = _desc3;
            desc4 = _desc4;

            order = _order;

            sfxStr = _sfxStr;

            // Collects the inner text of each font element that holds no nested tags and drops any
            // text outside font tags, so "<font color=red>Go</font> to <font size=2>town</font>"
            // gives the title "Gotown".
            MatchCollection matches = Regex.Matches(desc1, @"<font [^<>]+>([^<>]+)</font>");

            String total = "";

            foreach (Match match in matches)
            {
                string content = match.Groups[1].Value;
                if(!string.IsNullOrEmpty(content))
                {
                    total += content;
                }
            }

            title = total;
        }

        public string file_name
        {
            get { return name; }
            set
            {
                name = value;
                // Only assignments through this property notify listeners, and writing the name
                // field directly raises no event.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("file_name"));
            }
        }

        public string title_name
        {
            get { return title; }
            set
            {
                title = value;
                // The event names the property title_name rather than the field, so bindings on
                // this property update.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("title_name"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
