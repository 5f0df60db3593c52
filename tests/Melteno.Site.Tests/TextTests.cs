/*
 * Renders text with the site's font description and checks the bitmap that results. Draw reads the
 * default font file through Helper.FontXml, lets an optional query collection override its
 * settings, and passes every resolved setting to Helper.CreateText. The tests then compare sizes,
 * pixels and parsed values. A last test reads one colour through ColorHelper.HexToColor in each
 * notation it accepts.
 */
namespace Melteno.Site.Tests
{
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using Melteno.Site.Helpers;
    using Xunit;

    public class TextTests
    {
        /// <summary>
        /// Resolved once from the site's web root, so every test reads the same font description.
        /// </summary>
        private static readonly string FontFile = Path.Combine(SiteHost.WebRoot, "cms/Data/fonts/default.xml");

        private static Bitmap Draw(string text, NameValueCollection query = null)
        {
            // A null query keeps the font description's own values; query keys o2 to o9 replace
            // them one by one.
            var fn = new Helper.FontXml(FontFile, query);
            return Helper.CreateText(text, fn.Transform, fn.Font, fn.Size, fn.Style, fn.Color, fn.BgColor, fn.Rotate, fn.Spacing, fn.MaxWidth);
        }

        [Fact]
        public void DrawsTheTextAsAPngInTheFontsColour()
        {
            using (var bmp = Draw("Hello"))
            using (var png = new MemoryStream())
            {
                bmp.Save(png, ImageFormat.Png);

                // Only the first four bytes of the saved stream are compared, which is enough to
                // tell that the PNG encoder wrote it.
                Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.ToArray().Take(4));
                // Flattens the bitmap into all its pixels, so one pixel of the expected colour
                // anywhere passes the test.
                var colours = Enumerable.Range(0, bmp.Width).SelectMany(x => Enumerable.Range(0, bmp.Height).Select(y => bmp.GetPixel(x, y)));
                // Alpha 255 demands a fully opaque pixel, so softened edge pixels alone would not
                // satisfy it.
                Assert.Contains(colours, c => c.A == 255 && c.R == 51 && c.G == 51 && c.B == 102);
            }
        }

        [Fact]
        public void QueryValuesOverrideTheFontDescription()
        {
            // Each key overrides one setting: size, style list, text colour, transform, background
            // colour in the pipe-separated form, rotation, spacing and maximum width.
            var query = new NameValueCollection { { "o2", "30px" }, { "o3", "bold,italic" }, { "o4", "#ff0000" }, { "o5", "uppercase" }, { "o6", "0|0|255" }, { "o7", "90" }, { "o8", "2" }, { "o9", "100" } };
            var fn = new Helper.FontXml(FontFile, query);

            Assert.Equal(30, fn.Size);
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, fn.Style);
            Assert.Equal(Color.FromArgb(255, 0, 0), fn.Color);
            Assert.Equal(Helper.TextTransform.Upper, fn.Transform);
            Assert.Equal(Color.FromArgb(0, 0, 255), fn.BgColor);
            Assert.Equal(90, fn.Rotate);
            Assert.Equal(2, fn.Spacing);
            Assert.Equal(100, fn.MaxWidth);
            // Without a query the size from the file is kept, which shows that the 30 above came
            // from the query.
            Assert.Equal(24, new Helper.FontXml(FontFile).Size);
        }

        [Fact]
        public void TransformSpacingAndMaxWidthChangeTheDrawing()
        {
            using (var plain = Draw("hello world"))
            using (var upper = Draw("hello world", new NameValueCollection { { "o5", "upper" } }))
            using (var capitals = Draw("HELLO WORLD"))
            using (var spaced = Draw("hello world", new NameValueCollection { { "o8", "3" } }))
            using (var wrapped = Draw("hello world", new NameValueCollection { { "o9", "80" } }))
            {
                // Upper-casing is applied before measuring, so the transformed text takes the size
                // of the same text typed in capitals.
                Assert.Equal(capitals.Size, upper.Size);
                // Spacing of 3 widens the line by 3 pixels per gap: "hello world" has 11
                // characters, so its 10 gaps add 30 pixels.
                Assert.Equal(plain.Width + 10 * 3, spaced.Width);
                // A maximum width of 80 fixes the bitmap width at 80 and breaks the two words onto
                // two lines, which doubles the height.
                Assert.Equal(80, wrapped.Width);
                Assert.Equal(2 * plain.Height, wrapped.Height);
            }
        }

        [Fact]
        public void ARotationGivesTheTurnedSize()
        {
            using (var plain = Draw("Hello"))
            using (var turned = Draw("Hello", new NameValueCollection { { "o7", "90" } }))
            {
                // A quarter turn swaps width and height; one pixel of slack allows for rounding of
                // the turned bounds.
                Assert.InRange(turned.Width, plain.Height, plain.Height + 1);
                Assert.InRange(turned.Height, plain.Width, plain.Width + 1);
            }
        }

        [Fact]
        public void ColoursAreReadInTheirThreeForms()
        {
            var expected = Color.FromArgb(51, 102, 153);

            // The same colour is written as six-digit hex, as three-digit shorthand where each
            // digit is doubled, as an rgb() call and as pipe-separated decimals.
            Assert.Equal(expected, ColorHelper.HexToColor("#336699"));
            Assert.Equal(expected, ColorHelper.HexToColor("#369"));
            Assert.Equal(expected, ColorHelper.HexToColor("rgb(51, 102, 153)"));
            Assert.Equal(expected, ColorHelper.HexToColor("51|102|153"));
        }
    }
}
