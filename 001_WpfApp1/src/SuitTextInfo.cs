/*
 * Turns one suit text string into bindable WPF display data: an input such as "3#7/label" becomes
 * two color codes plus the text after the slash. The constructor records the shared color
 * dictionary and the index, derives the type label, and splits the string. It passes each code to
 * SetColor1 or SetColor2, which look the code up in the dictionary and set a background brush, its
 * code text and a contrasting foreground brush. Every property setter raises PropertyChanged so
 * bound controls refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfApp1
{
    class SuitTextInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Writing these public fields directly skips PropertyChanged, so bound views only update
        /// when the Text and Index properties are used.
        /// </summary>
        public String text;
        public int index;
        Dictionary<int, string> colorDic;
        /// <summary>
        /// Code texts start as "255" and both background brushes as opaque white until a successful
        /// lookup replaces them.
        /// </summary>
        String cTxt1 = "255", cTxt2 = "255";

        String typeName = "套装名字";

        public string aloneStr = "";




        System.Windows.Media.SolidColorBrush color1 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
        System.Windows.Media.SolidColorBrush color2 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
        /// <summary>
        /// Foreground brushes start black, matching the white default backgrounds.
        /// </summary>
        System.Windows.Media.SolidColorBrush fcolor1 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0));
        System.Windows.Media.SolidColorBrush fcolor2 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0));

        public string Text
        {
            get { return text; }
            set { text = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text")); }
        }
        public String CTxt1
        {
            get { return cTxt1; }
            set { cTxt1 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CTxt1")); }
        }
        public String CTxt2
        {
            get { return cTxt2; }
            set { cTxt2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CTxt2")); }
        }
        public int Index
        {
            get { return index; }
            set { index = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Index")); }
        }

        /// <summary>
        /// A null str throws at the Contains call; colorDic is only read later, inside SetColor1
        /// and SetColor2.
        /// </summary>
        public SuitTextInfo(Dictionary<int, string> _colorDic, String str, int num)
        {
            colorDic = _colorDic;
            index = num;
            // Zero or a negative index keeps the default label; index 3 yields the label 第3件.
            if (index > 0)
            {
                typeName = string.Format("第{0}件", index);
            }

            // Without a slash the whole string is the text and both colors keep their defaults.
            if (!str.Contains('/'))
            {
                text = str;
                return;
            }
            string[] strList = str.Split('/');
            // Split always returns at least two parts once a slash is present, so this holds; in
            // "1#2/a/b" only "a" becomes text.
            if (strList.Length > 1)
            {
                String[] tempList = strList[0].Split('#');
                // If the part before the slash has no '#', text is never assigned and stays null.
                if (tempList.Length > 1)
                {
                    SetColor1(tempList[0]);
                    SetColor2(tempList[1]);
                    text = strList[1];
                }
            }


        }

        //字体颜色color 1          
        public void SetColor1(String colorStr)
        {
            int num;
            string temp;
            // Non-numeric codes and codes missing from the dictionary return silently and leave
            // every color property unchanged.
            if (int.TryParse(colorStr, out num))
            {
                if (colorDic.TryGetValue(num, out temp))
                {
                    // The stored string is parsed as an HTML color, and FromRgb rebuilds it as
                    // fully opaque, so any alpha is dropped.
                    System.Drawing.Color _color = System.Drawing.ColorTranslator.FromHtml(temp);
                    System.Windows.Media.SolidColorBrush _color1 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(_color.R, _color.G, _color.B));
                    Color1 = _color1;

                    CTxt1 = colorStr;
                    // Text turns black when any channel exceeds 150, else white; "#FF0000" has
                    // R=255 and gets black, while "#404040" (all 64) gets white.
                    if (_color.R > 150 || _color.G > 150 || _color.B > 150)
                    {
                        Fcolor1 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                    }
                    else
                    {
                        Fcolor1 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
                    }
                }
            }
        }

        //字体颜色color 2
        public void SetColor2(String colorStr)
        {
            int num;
            string temp;
            // Same lookup and contrast rule as SetColor1, applied to the second color slot.
            if (int.TryParse(colorStr, out num))
            {

                if (colorDic.TryGetValue(num, out temp))
                {
                    System.Drawing.Color _color = System.Drawing.ColorTranslator.FromHtml(temp);
                    System.Windows.Media.SolidColorBrush _color2 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(_color.R, _color.G, _color.B));

                    Color2 = _color2;
                    CTxt2 = colorStr;
                    if (_color.R > 150 || _color.G > 150 || _color.B > 150)
                    {
                        Fcolor2 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                    }
                    else
                    {
                        Fcolor2 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
                    }
                }
            }
        }

        /// <summary>
        /// Background brush for the first code; raises a change notification on every set, even
        /// when the value is the same.
        /// </summary>
        public System.Windows.Media.SolidColorBrush Color1
        {
            get
            {
                return color1;
            }

            set
            {
                color1 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Color1"));
            }
        }

        public System.Windows.Media.SolidColorBrush Color2
        {
            get
            {
                return color2;
            }

            set
            {
                color2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Color2"));
            }
        }


        /// <summary>
        /// Foreground brush chosen by SetColor1 to contrast with Color1.
        /// </summary>
        public System.Windows.Media.SolidColorBrush Fcolor1
        {
            get
            {
                return fcolor1;
            }

            set
            {
                fcolor1 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Fcolor1"));
            }
        }

        public System.Windows.Media.SolidColorBrush Fcolor2
        {
            get
            {
                return fcolor2;
            }

            set
            {
                fcolor2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Fcolor2"));
            }
        }

        //类型名字
        public String TypeName
        {
            // Defaults to the fixed suit-name label unless the constructor received a positive
            // index.
            get { return typeName; }
            set { typeName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TypeName")); }
        }


        /// <summary>
        /// Null until a binding subscribes, hence the null-conditional invokes in each setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
