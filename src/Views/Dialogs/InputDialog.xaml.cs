/*
 * Modal prompt for one line of text. InputText starts as the default value and is overwritten with
 * the box's text only when OK is clicked, so callers should check DialogResult.
 */
using System.Windows;

namespace SlideImageShow.Views.Dialogs
{
    public partial class InputDialog : Window
    {
        public string InputText { get; private set; }

        public InputDialog(string title, string message, string defaultValue = "")
        {
            InitializeComponent();
            this.Title = title;
            this.MessageText.Text = message;
            this.InputTextBox.Text = defaultValue;
            this.InputText = defaultValue;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.InputText = this.InputTextBox.Text;
            this.DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InputTextBox.Focus();
            // Selecting all lets typing replace the default at once.
            this.InputTextBox.SelectAll();
        }
    }
}
