/*
 * Loads icons as managed Bitmaps from native calls that return a 32-bit DIB as a handle, a bits
 * pointer, a width and a height. Each loader wraps the bits in a temporary Bitmap with
 * BitmapFromDIB32, draws that into a managed copy with CopyBitmap, and then frees the DIB with
 * FreeDIB. The copy must be made before the free, because the wrapper points straight at the
 * native bits. A missing input, an empty image or any exception yields null. SetImageSizeMode only
 * forwards a flag to the native side.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace MyDock.Shell {
    public static class ShellUtils {
        [DllImport("MyDockLib.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern bool ShellGraphics_LoadIconFromFile(string Path, int Index, ref IntPtr BitmapHandle, ref IntPtr BitsOut, ref int Width, ref int Height);

        [DllImport("MyDockLib.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern bool ShellGraphics_LoadIconOfFile(string Path, IntPtr Pidl, ref IntPtr BitmapHandle, ref IntPtr BitsOut, ref int Width, ref int Height);

        [DllImport("MyDockLib.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern bool ShellGraphics_SetImageSizeMode(bool FindLargeImages);

        internal static class GraphicHelpers {
            [DllImport("MyDockLib.dll", ExactSpelling = true, SetLastError = true)]
            public static extern IntPtr FreeDIB(ref IntPtr hbm);

            public static Bitmap BitmapFromDIB32(int width, int height, IntPtr Scan0) {
                if (Scan0 == IntPtr.Zero) //failed to create bitmap
                    return null;

                Bitmap BM;
                // The negative stride reads the buffer bottom-up, since the DIB rows are stored
                // upside down, so the first row given is the top row, last in memory. The Bitmap
                // wraps the native memory without copying it.
                BM = new Bitmap(width, height, -4 * width, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, Scan0 + (height - 1) * 4 * width);

                // Zero width or height gives null, so callers only ever copy a non-empty image.
                if (BM == null || BM.Width == 0 || BM.Height == 0) {
                    if (BM != null) {
                        BM.Dispose();
                        BM = null;
                    }
                    return null;
                }
                return BM;
            }

            /// <summary>
            /// Drawing into a new 32bppArgb bitmap makes pixel storage that GDI+ owns. In doing so,
            /// the premultiplied source pixels are converted to straight ARGB.
            /// </summary>
            public static Bitmap CopyBitmap(Bitmap Bitmap) {
                if (Bitmap == null) //Unable to clone, failsafe
                    return null;
                if (Bitmap.Width == 0 || Bitmap.Height == 0) //Unable to clone, in case of 0 pixels
                    return null;

                //make managed copy of bitmap
                Bitmap output = new Bitmap(Bitmap.Width, Bitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Graphics G = Graphics.FromImage(output);
                G.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                G.DrawImage(Bitmap, new Rectangle(0, 0, Bitmap.Width, Bitmap.Height), 0, 0, Bitmap.Width, Bitmap.Height, GraphicsUnit.Pixel);
                G.Dispose();
                return output;
            }
        }

        /// <summary>
        /// The file must exist. Index selects which icon inside the file to load.
        /// </summary>
        public static Bitmap LoadIconFromFile(string Path, int Index) {
            if (Path == "" || !System.IO.File.Exists(Path))
                return null;

            Bitmap BM = null;
            try {
                int Width = 0;
                int Height = 0;
                IntPtr pBits = IntPtr.Zero;
                IntPtr hBm = IntPtr.Zero;
                // The return value is ignored. On failure pBits stays zero, so BitmapFromDIB32
                // returns null, CopyBitmap returns null, and disposing a null in using is allowed.
                ShellGraphics_LoadIconFromFile(Path, Index, ref hBm, ref pBits, ref Width, ref Height);
                using (Bitmap Wrapped = GraphicHelpers.BitmapFromDIB32(Width, Height, pBits))
                    BM = GraphicHelpers.CopyBitmap(Wrapped);
                // Freed only after the copy is made, since the wrapped bitmap reads from this
                // DIB's memory.
                if (hBm != IntPtr.Zero)
                    GraphicHelpers.FreeDIB(ref hBm);
            } catch (Exception) { }
            return BM;
        }

        public static void SetImageSizeMode(bool FindLargeImages) {
            ShellGraphics_SetImageSizeMode(FindLargeImages);
        }

        /// <summary>
        /// Either a path or an ID list is enough. There is no file-existence check, so items known
        /// only by their ID list can still load.
        /// </summary>
        public static Bitmap LoadIconOfFile(string Path, IntPtr Pidl) {
            if (Path == "" && Pidl == IntPtr.Zero)
                return null;

            Bitmap BM = null;
            try {
                int Width = 0;
                int Height = 0;
                IntPtr pBits = IntPtr.Zero;
                IntPtr hBm = IntPtr.Zero;
                ShellGraphics_LoadIconOfFile(Path, Pidl, ref hBm, ref pBits, ref Width, ref Height);
                using (Bitmap Wrapped = GraphicHelpers.BitmapFromDIB32(Width, Height, pBits))
                    BM = GraphicHelpers.CopyBitmap(Wrapped);
                if (hBm != IntPtr.Zero)
                    GraphicHelpers.FreeDIB(ref hBm);
            } catch (Exception) { }
            return BM;
        }
    }
}
