/*
 * Moves raw pixel bytes between byte arrays and the Android bitmaps behind NGraphics image
 * canvases. CanvasFromArray fills a new canvas from a buffer, GetArray copies an image out as
 * ARGB_8888 bytes, and CleanCanvas clears a canvas to transparent. All three cast to BitmapCanvas
 * or BitmapImage, so they need canvases made by the Android platform.
 */
using Android.Graphics;
using Java.Nio;
using NGraphics;

namespace NGraphicsExt
{
    public static class NGraphicsHelper
    {
        public static IImageCanvas CanvasFromArray(Size size, byte[] inBuffer)
        {
            // Create result
            var resultCanvas = Platforms.Current.CreateImageCanvas(size, 1, true) as BitmapCanvas;
            var resultCanvasImage = resultCanvas.GetImage() as BitmapImage;

            ByteBuffer buffer = ByteBuffer.Wrap(inBuffer);
            resultCanvasImage.Bitmap.CopyPixelsFromBuffer(buffer);

            return resultCanvas;
        }

        public static void GetArray(this IImage image, byte[] destBuffer)
        {
            var realBitmap = (image as BitmapImage).Bitmap.Copy(Bitmap.Config.Argb8888, false);
            ByteBuffer buffer = ByteBuffer.Allocate(realBitmap.ByteCount);
            realBitmap.CopyPixelsToBuffer(buffer);
            // CopyPixelsToBuffer leaves the position at the end, so Rewind is needed before
            // reading; destBuffer must hold at least ByteCount (width × height × 4) bytes.
            buffer.Rewind();
            buffer.Get(destBuffer, 0, realBitmap.ByteCount);
        }
        public static void CleanCanvas(this IImageCanvas inCanvas)
        {
            var bitmapCanvas = inCanvas as BitmapCanvas;
            var bitmap = bitmapCanvas.GetImage() as BitmapImage;
            bitmap.Bitmap.EraseColor(Android.Graphics.Color.Transparent);
        }

        public static IImageCanvas OverlayCanvas(Size size)
        {
            // Create result
            return Platforms.Current.CreateImageCanvas(size, 1, true);
        }



    }
}
