/*
 * Holds two display strings, a numeric value, an integer with its string form, and a brush chosen
 * from thresholds on spTime and oneTime. Setting SpTime writes the backing fields directly without
 * raising PropertyChanged, so bound views see nothing new until SpTimeStr or LColor is assigned
 * through their properties. RushColor reapplies the same colour thresholds, for example after
 * oneTime has been changed.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
namespace WpfApp1
{
    class TimeMesInfo : INotifyPropertyChanged
    {
        private String sTime;
        private String textStr;
        public String spTimeStr;
        private double lValue;
        private SolidColorBrush lColor;

        private int spTime;
        public int oneTime;
        public event PropertyChangedEventHandler PropertyChanged;


        public TimeMesInfo()
        {

        }
        public TimeMesInfo Clone()
        {
            // Shallow copy: the clone receives the same brush reference and the same
            // PropertyChanged subscribers as the original.
            return MemberwiseClone() as TimeMesInfo;
        }

        public String STime
        {
            get { return this.sTime; }
            set { this.sTime = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("STime")); }
        }
        public String TextStr
        {
            get { return this.textStr; }
            set { this.textStr = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TextStr")); }
        }

        public SolidColorBrush LColor
        {
            get { return this.lColor; }
            set { this.lColor = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LColor")); }
        }

        public double LValue
        {
            get { return this.lValue; }
            set { this.lValue = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LValue")); }
        }

        public int SpTime
        {
            get { return this.spTime; }
            set
            {
                // Writes fields directly, so no PropertyChanged fires for SpTime, SpTimeStr or
                // LColor.
                this.spTime = value;
                this.spTimeStr = spTime.ToString();
                // oneTime above 100 forces red whatever spTime is; otherwise spTime of 32 or less
                // is green, 33 to 100 is yellow, and above 100 is red. For example, spTime 50 with
                // oneTime 0 gives yellow.
                if (oneTime > 100)
                {
                    lColor = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                }
                else if (spTime <= 32)
                {
                    lColor = new SolidColorBrush(Color.FromRgb(0, 255, 0));
                }else if(spTime <= 100)
                {
                    lColor = new SolidColorBrush(Color.FromRgb(255, 255, 0));
                }
                else
                {
                    lColor = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                }
                
            }
        }

        public String SpTimeStr
        {
            get { return this.spTimeStr; }
            set { this.spTimeStr = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SpTimeStr")); }
        }
        public void RushColor()
        {
            // Same thresholds as the SpTime setter; the brush goes into the field, so no change
            // notification is raised.
            if (oneTime > 100)
            {
                lColor = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            }
            else if (spTime <= 32)
            {
                lColor = new SolidColorBrush(Color.FromRgb(0, 255, 0));
            }
            else if(spTime <= 100)
            {
                lColor = new SolidColorBrush(Color.FromRgb(255, 255, 0));
            }
            else
            {
                lColor = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            }
        }
    }
}
