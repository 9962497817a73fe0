/*
 * Shows a palette window of color swatches and reports the picked color's key through the
 * useColorDel callback given to the constructor. The constructor copies a hidden template grid
 * once per entry of Util.GetColortType, lays the copies out ten per line, and wires each copy to
 * SelColorMouseLBD, which passes that swatch's integer key. Closing the window passes -1 instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Drawing;
using WpfApp1;

namespace WpfApp1
{
    /// <summary>
    /// ShiftColor.xaml 的交互逻辑
    /// </summary>
    public partial class ShiftColor : Window
    {
        private useColorDel useColorFunc;
        private string xamlColorGrid;
        public ShiftColor(useColorDel _useColorFunc)
        {
            InitializeComponent();
            this.useColorFunc = _useColorFunc;

            // The template is serialized once so that each XamlReader.Parse below yields an
            // independent copy. XamlWriter does not carry event handlers, so each copy is wired on
            // its own.
            this.xamlColorGrid = XamlWriter.Save(colorGrid);
            colorGrid.Visibility = Visibility.Hidden;
            Dictionary<int, string> allColor = Util.GetColortType();
            int j = 0;
            foreach (KeyValuePair<int, string> kvp in allColor)
            {
                // row holds the column slot and y the line, so j = 23 gives a margin of (3 * 41, 2
                // * 31) = (123, 62).
                int row = j % 10;
                double y = Math.Floor((double)(j / 10));
                Grid grid = XamlReader.Parse(xamlColorGrid) as Grid;
                grid.Margin = new System.Windows.Thickness(row * 41, y * 31, 0, 0);
                grid.Tag = kvp.Key;
                grid.Visibility = Visibility.Visible;
                grid.MouseLeftButtonDown += SelColorMouseLBD;
                this.addGrid.Children.Add(grid);
                try
                {
                    System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(kvp.Value);
                    SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
                    grid.Background = brush;
                    (grid.Children[0] as Label).Content = kvp.Key;
                    j++;
                }
                catch (Exception) { }

            }
        }

        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (useColorFunc != null)
            {
                useColorFunc(-1);
            }
        }
        private void SelColorMouseLBD(object sender, MouseButtonEventArgs e)
        {
            // Tag holds the int key that the constructor stored.
            int colorIndex = (int)((sender as Grid).Tag);
            if (useColorFunc != null)
            {
                useColorFunc(colorIndex);
            }
        }

    }
}
