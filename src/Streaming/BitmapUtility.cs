/*
 * Wraps a raw device-independent bitmap (info header followed by pixels) in a 14-byte BMP file
 * header in memory and decodes it with WPF into a frozen BitmapSource.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Telvonex.MediaEngine.Streaming
{
    internal class BitmapUtility
    {
        public static BitmapSource BitmapSourceFromByteArray(byte[] imageBuffer)
        {
            using (MemoryStream memoryStream = new MemoryStream(imageBuffer.Length + 14))
            using (BinaryWriter writer = new BinaryWriter(memoryStream))
            {
                // BinaryWriter writes each ASCII char as one byte, so 'B', 'M', the int size and
                // two reserved shorts add up to 14 bytes.
                writer.Write('B');
                writer.Write('M');
                writer.Write(imageBuffer.Length + 14);
                writer.Write((short)0);
                writer.Write((short)0);
                // Pixel offset is the info header size, taken from its low byte, plus 14; a
                // 40-byte header gives 54. An empty buffer throws here.
                writer.Write(imageBuffer[0] + 14);
                writer.Write(imageBuffer, 0, imageBuffer.Length);
                // The decoder reads from the current position, so it starts at the file header.
                memoryStream.Position = 0;
                BitmapImage bitmapSource = new BitmapImage();
                bitmapSource.BeginInit();
                bitmapSource.StreamSource = memoryStream;
                // OnLoad decodes everything in EndInit, so disposing the stream afterwards is
                // harmless; Freeze lets other threads use the image.
                bitmapSource.CacheOption = BitmapCacheOption.OnLoad;
                bitmapSource.EndInit();
                bitmapSource.Freeze();

                return bitmapSource;
            }
        }
    }
}
