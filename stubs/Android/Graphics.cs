// Stand-in for Mono.Android's Android.Graphics (.Drawables): bitmaps carry a size and no pixels (read from the
// PNG header of the app's placeholder drawables; a missing or empty file gives 48x48); drawing does nothing.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>The drawable it was decoded from, which the screen names.</summary>
        internal string Name;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Resources res, int id) => DecodeResource(res, id, null);

        public static Bitmap DecodeResource(Resources res, int id, Options opts)
        {
            // A missing drawable still gives a 48x48 bitmap, unlike Android, whose decodeResource
            // returns null when nothing can be opened or decoded.
            var file = Resources.File("Drawable", id);
            using (var stream = file == null ? Stream.Null : File.OpenRead(file))
            {
                var bitmap = Decode(stream, opts);
                if (bitmap != null)
                    bitmap.Name = StandIn.Device.ResName("Drawable", id);
                return bitmap;
            }
        }

        public static Bitmap DecodeStream(Stream stream) => Decode(stream, null);

        public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.Run(() => DecodeStream(stream));

        private static Bitmap Decode(Stream stream, Options opts)
        {
            var header = new byte[24];
            int read = 0, n;
            while (read < 24 && (n = stream.Read(header, read, 24 - read)) > 0)
                read += n;
            bool png = read == 24 && header[1] == 'P' && header[2] == 'N' && header[3] == 'G';
            // Any sample size divides the bounds here; Android rounds it down to a power of two,
            // so 3 acts as 2 there.
            int sample = Math.Max(1, opts?.InSampleSize ?? 1);
            int width = Math.Max(1, (png ? BigEndian(header, 16) : 48) / sample);
            int height = Math.Max(1, (png ? BigEndian(header, 20) : 48) / sample);
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
                if (opts.InJustDecodeBounds)
                    return null;
            }
            return new Bitmap(width, height);
        }

        private static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; internal set; }
            public int OutHeight { get; internal set; }
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public int Save() => 0;
        public void Restore() { }
        public void DrawText(string text, float x, float y, Paint paint) { }
        public void Scale(float sx, float sy, float px, float py) { }
        public void Rotate(float degrees, float px, float py) { }
    }

    public struct Color
    {
        private readonly uint argb;

        public Color(int r, int g, int b) : this(0xFF000000u | (uint)(r << 16 | g << 8 | b))
        {
        }

        private Color(uint argb)
        {
            this.argb = argb;
        }

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((uint)(alpha << 24 | red << 16 | green << 8 | blue));

        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            uint value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color(hex.Length == 6 ? value | 0xFF000000u : value);
        }

        public static Color Black => new Color(0, 0, 0);
        public static Color Gray => new Color(0x88, 0x88, 0x88);
        public static Color Transparent => new Color(0u);
    }

    public class Matrix : Java.Lang.Object
    {
    }

    public class Paint : Java.Lang.Object
    {
        public Paint(PaintFlags flags) { }

        public Align TextAlign { get; set; }
        public float TextSize { get; set; }
        public void SetARGB(int a, int r, int g, int b) { }
        /// <summary>
        /// Width is half the text size per character, so 4 characters at size 20 give 40; Android
        /// measures the actual glyphs.
        /// </summary>
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize / 2;

        public enum Align { Left, Center, Right }
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1 }

    public class Typeface : Java.Lang.Object
    {
        /// <summary>
        /// The path is not read, so a missing font asset still gives a typeface; Android throws in
        /// that case.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface();
    }

    public enum TypefaceStyle { Normal = 0 }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public void SetBounds(int left, int top, int right, int bottom) { }
        public void Draw(Canvas canvas) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { }
    }
}
