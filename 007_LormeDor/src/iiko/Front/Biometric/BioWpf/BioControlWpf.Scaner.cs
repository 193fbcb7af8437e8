using System;
using System.IO;
using System.Windows;
using Resto.Front.Api;

namespace LormeDor.iiko.Front.Biometric.BioWpf
{
    /// <summary>
    /// The rest of the registration window: the reader's start and the close button.
    /// </summary>
    public partial class BioControlWpf
    {
        private void InitScaner()
        {
            try
            {
                _ZK = new ZKFPEngXControl.ZKFPEngX();
                _ZK.OnCapture += DoCapture;
                // Zero from InitEngine is taken as success. Only then is the 1:N cache created.
                if (_ZK.InitEngine() == 0)
                {
                    _zkDBHandle = _ZK.CreateFPCacheDB();
                    Info.Text = Properties.Resources.FingersText;
                }
                else
                {
                    Info.Text = Properties.Resources.FailedFPInit;
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"[BioControlWpf] reader: {e}");
                Info.Text = Properties.Resources.WrongPluginFp;
            }
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            CloseWpf = true;
            // Null when creating the component threw.
            if (_ZK != null)
            {
                // Unhooked before teardown, so DoCapture is not called while the engine shuts
                // down.
                _ZK.OnCapture -= DoCapture;
                _ZK.FreeFPCacheDB(_zkDBHandle);
                _ZK.EndEngine();
            }
            // The parameterless Close is Window.Close, not this handler, so this does not recurse.
            Close();
        }
    }

    /// <summary>
    /// Turns the reader's raw image (one grey byte per pixel, rows top down) into an 8-bit BMP.
    /// </summary>
    public static class BitmapFormat
    {
        public static void GetBitmap(byte[] buffer, int nWidth, int nHeight, ref MemoryStream ms)
        {
            // Rows are padded to a multiple of 4 bytes. For example, width 258 gives stride 260
            // with 2 pad bytes.
            var stride = (nWidth + 3) / 4 * 4;
            var writer = new BinaryWriter(ms);
            writer.Write((ushort)0x4D42);
            // File size = 54 header bytes + 1024 palette bytes (256 × 4) + pixels. For 258 × 300,
            // that is 54 + 1024 + 78000 = 79078.
            writer.Write(54 + 1024 + stride * nHeight);
            writer.Write(0);
            writer.Write(54 + 1024);
            writer.Write(40);
            writer.Write(nWidth);
            writer.Write(nHeight);
            writer.Write((ushort)1);
            writer.Write((ushort)8);
            writer.Write(0);
            writer.Write(stride * nHeight);
            writer.Write(0);
            writer.Write(0);
            writer.Write(256);
            writer.Write(0);
            // Entry i is grey (i, i, i), so each raw byte shows as its own grey level.
            for (var i = 0; i < 256; i++)
                writer.Write(new[] { (byte)i, (byte)i, (byte)i, (byte)0 });
            // BMP stores rows bottom-up, so the buffer's last row is written first. The buffer
            // must hold at least nWidth × nHeight bytes.
            for (var y = nHeight - 1; y >= 0; y--)
            {
                writer.Write(buffer, y * nWidth, nWidth);
                writer.Write(new byte[stride - nWidth]);
            }
            // The writer is not disposed, because disposing it would close ms.
            writer.Flush();
            // Rewound so that the caller reads the image from its first byte.
            ms.Position = 0;
        }
    }
}
