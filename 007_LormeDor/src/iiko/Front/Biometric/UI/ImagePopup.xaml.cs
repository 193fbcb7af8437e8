/*
 * Window showing a message and, when given, a System.Drawing image converted for WPF; its OK
 * button closes it.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Image = System.Drawing.Image;

namespace LormeDor.iiko.Front.Biometric.UI
{
    /// <summary>
    /// Логика взаимодействия для ImagePopup.xaml
    /// </summary>
    public partial class ImagePopup : Window
    {
        public ImagePopup(Image image, string message)
        {
            InitializeComponent();

            ShowInTaskbar = false;

            txtMessage.Text = message;

            // The image is saved as BMP and its bytes copied into a new MemoryStream kept by the
            // BitmapImage, so disposing the first stream does not affect it; with no image only
            // the message shows.
            if (image != null)
            {
                using (var ms = new MemoryStream())
                {
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = new MemoryStream(ms.ToArray());
                    bi.EndInit();
                    imageHolder.Source = bi;
                }
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
