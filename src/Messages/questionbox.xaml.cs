/*
 * Asks the user a question and records the answer in QuestionResult, which callers read after the
 * window closes.
 */
using System.Windows;

namespace SnippetStore.Messages
{
    /// <summary>
    /// Interaction logic for QuestionBox.xaml
    /// </summary>
    public partial class QuestionBox : Window
    {
        public enum QResult
        {
            OK,
            CANCEL
        }

        /// <summary>
        /// Holds OK, the enum's first value, if the window closes without either button, for
        /// example from the title bar.
        /// </summary>
        public QResult QuestionResult { get; private set; }

        public QuestionBox(string message)
        {
            InitializeComponent();

            dialogMessage.Text = message;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            QuestionResult = QResult.OK;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            QuestionResult = QResult.CANCEL;
            Close();
        }
    }
}
