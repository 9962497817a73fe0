// Stand-in for AvalonEdit's search panel (see TextEditor.cs): Ctrl+F asks for a text, F3 selects
// its next occurrence after the caret, wrapping to the start.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Search
{
    public class SearchPanel
    {
        private readonly TextBox textBox;
        private string searchText = "";

        private SearchPanel(TextBox textBox)
        {
            this.textBox = textBox;
            textBox.PreviewKeyDown += OnKeyDown;
        }

        public static SearchPanel Install(TextArea textArea)
        {
            return new SearchPanel(textArea.TextBox);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
            {
                string asked = Ask(string.IsNullOrEmpty(textBox.SelectedText) ? searchText : textBox.SelectedText);
                if (asked == null) return;
                searchText = asked;
                FindNext(textBox.SelectionStart);
                e.Handled = true;
            }
            else if (e.Key == Key.F3)
            {
                FindNext(textBox.SelectionStart + textBox.SelectionLength);
                e.Handled = true;
            }
        }

        private void FindNext(int from)
        {
            if (string.IsNullOrEmpty(searchText)) return;
            string text = textBox.Text;
            int index = text.IndexOf(searchText, Math.Min(from, text.Length), StringComparison.OrdinalIgnoreCase);
            if (index < 0) index = text.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
            if (index < 0) return;
            textBox.Select(index, searchText.Length);
            textBox.Focus();
        }

        private string Ask(string current)
        {
            var input = new TextBox { Text = current, MinWidth = 240, Margin = new Thickness(6) };
            var window = new Window
            {
                Title = "Find",
                Content = input,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Window.GetWindow(textBox),
            };
            bool accepted = false;
            input.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) { accepted = true; window.Close(); }
                else if (e.Key == Key.Escape) window.Close();
            };
            input.Loaded += (s, e) => { input.Focus(); input.SelectAll(); };
            window.ShowDialog();
            return accepted ? input.Text : null;
        }
    }
}
