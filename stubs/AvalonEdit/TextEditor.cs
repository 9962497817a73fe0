// Stand-in for the AvalonEdit editor control (not served by the package registry), written from
// this program's callers only: a plain TextBox that takes the XAML the windows give it. Text,
// SelectionStart, SelectedText, TextChanged and KeyDown come from the TextBox; line numbers are
// not drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Editing;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            TextArea = new TextArea(this);
        }

        public static readonly DependencyProperty ShowLineNumbersProperty =
            DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextEditor));

        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        public TextArea TextArea { get; }

        // A TextBox marks every mouse-down as handled; the editor lets a right-button handler
        // given in XAML (ShiftText's colour picker) run all the same.
        public new event MouseButtonEventHandler MouseRightButtonDown
        {
            add { AddHandler(MouseRightButtonDownEvent, value, true); }
            remove { RemoveHandler(MouseRightButtonDownEvent, value); }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>The editing surface of a TextEditor: here the editor's TextBox itself.</summary>
    public class TextArea
    {
        public TextArea(TextBox textBox)
        {
            TextBox = textBox;
        }

        public TextBox TextBox { get; }
    }
}
