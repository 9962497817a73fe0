/*
 * Holds one line of styled text: a row number, the text, a numeric color, a layer name and a feed
 * flag, each behind a plain get/set property. The constructor takes the color as text and turns it
 * into an int, so callers can pass raw field values straight in.
 */
namespace WpfApp1
{
    class FontMes
    {
        private int row;
        private string str;
        private int color;
        private string layer;
        private bool feed;
        public FontMes(int _row, string _str, string _color, string _layer, bool _feed)
        {
            this.str = _str;
            this.layer = _layer;
            this.feed = _feed;
            this.row = _row;
            int a;
            // int.TryParse takes only whole-number text. "12" stores 12, while null, "", "1.5",
            // "0x0C" or a value past int range all fail and fall back to color 0.
            if (int.TryParse(_color, out a))
            {
                this.color = a;
            }
            else
            {
                this.color = 0;
            }
        }
        public int Row
        {
            get
            {
                return row;
            }

            set
            {
                row = value;
            }
        }

        public string Str
        {
            get
            {
                return str;
            }

            set
            {
                str = value;
            }
        }

        public int Color
        {
            get
            {
                return color;
            }

            set
            {
                color = value;
            }
        }

        public string Layer
        {
            get
            {
                return layer;
            }

            set
            {
                layer = value;
            }
        }

        public bool Feed
        {
            get
            {
                return feed;
            }

            set
            {
                feed = value;
            }
        }
    }
}
