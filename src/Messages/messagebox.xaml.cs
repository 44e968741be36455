/*
 * Shows a message window whose title and icon follow the chosen dialog type. The constructor loads
 * a matching image from the application's resources and sets the message text. The close button
 * only closes the window.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace SnippetStore.Messages
{
    /// <summary>
    /// Interaction logic for messagebox.xaml
    /// </summary>
    public partial class MsgBox : Window
    {
        public enum DialogType
        {
            Information,
            Warning,
        }

        public MsgBox(DialogType dialogType, string message)
        {
            InitializeComponent();

            // The two checks are independent. A value outside both leaves the title and image as
            // InitializeComponent set them.
            if (dialogType == DialogType.Information)
            {
                var dialogImageInformation = new BitmapImage();
                dialogImageInformation.BeginInit();
                // The pack URI points to an image built into the application, not a file on disk.
                dialogImageInformation.UriSource = new Uri("pack://application:,,,/img/icons8-information-64.png");
                dialogImageInformation.EndInit();
                this.Title = "Information";
                dialogImage.Source = dialogImageInformation;
            }

            if (dialogType == DialogType.Warning)
            {
                var dialogImageWarning = new BitmapImage();
                dialogImageWarning.BeginInit();
                dialogImageWarning.UriSource = new Uri("pack://application:,,,/img/icons8-warning-64.png");
                dialogImageWarning.EndInit();
                this.Title = "Warning";
                dialogImage.Source = dialogImageWarning;
            }

            // The text is set for every dialog type.
            dialogMessage.Text = message;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
