/*
 * A Window subclass that only builds a ProgressBar with the given size and range, starting at 0,
 * and exposes it through getProgressBar and setValue.
 */
using System.Windows;
using System.Windows.Controls;
namespace WpfApp1 {
  public class MyProgressBar:Window {
    private ProgressBar progressBar;
    public MyProgressBar(int width, int height, int min, int max) {
      progressBar = new ProgressBar();
      progressBar.Width = width;
      progressBar.Height = height;
      progressBar.Maximum = max;
      progressBar.Minimum = min;
      progressBar.Value = 0;
    }
    public ProgressBar getProgressBar() {
      return progressBar;
    }
    public void setValue(int value) {
      progressBar.Value = value;
    }
  }
}
