/*
 * Displays a message, a header and an optional System.Drawing image in a window that its OK button
 * closes. A null image leaves the image area empty.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace LormeDor.Front.UI
{
    /// <summary>
    /// Interaction logic for ImagePopUpWindow.xaml
    /// </summary>
    internal partial class ImagePopUpWindow : Window
    {
        public ImagePopUpWindow(Image image, string message, string header)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            txtMessage.Text = message;
            txtHeader.Text = header;

            if (image != null)
            {
                using (var ms = new MemoryStream())
                {
                    // WPF's BitmapImage cannot take a System.Drawing.Image directly, so the image
                    // is first written out as BMP bytes.
                    image.Save(ms, ImageFormat.Bmp); // default format to BMP
                    var bmpImage = new BitmapImage();
                    bmpImage.BeginInit();
                    // The bytes are copied into a new stream that is not disposed, so the bitmap
                    // can still read them after ms is disposed at the end of the using block.
                    bmpImage.StreamSource = new MemoryStream(ms.ToArray());
                    bmpImage.EndInit();
                    imageHolder.Source = bmpImage;
                }
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
