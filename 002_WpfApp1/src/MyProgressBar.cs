/*
 * A window that builds a progress bar from the given size and range, starting at 0. The window
 * does not place the bar in its content, so callers fetch it with getProgressBar and move it with
 * setValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApp1
{
    public class MyProgressBar : Window
    {
        private ProgressBar progressBar;

        public MyProgressBar(int width,int height,int min,int max)
        {
            this.progressBar = new ProgressBar();
            progressBar.Width = width;
            progressBar.Height = height;
            progressBar.Maximum = max;
            progressBar.Minimum = min;
            progressBar.Value = 0;
        }

        public ProgressBar getProgressBar()
        {
            return this.progressBar;
        }
        public void setValue(int value)
        {
            progressBar.Value = value;
        }
      

    }
}
