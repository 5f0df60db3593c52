/*
 * Renders strings into bitmaps with GDI+, using font settings read from an XML file and optional
 * query values. FontXml starts from fixed defaults, applies the file's elements in document order,
 * then applies query keys, so query values win. CreateText measures the text on a scratch bitmap,
 * wraps it into lines when a maximum width is set, and paints each line onto a bitmap of the
 * computed size. It then passes the result through Rotate when an angle is given. Each returned
 * Bitmap belongs to the caller, who must dispose it.
 */
namespace Melteno.Site
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.UI;

    using Melteno.Site.Helpers;

    using melteno.Site.Managers;

    using System.Xml;

    using System.Collections.Specialized;

    using System.Drawing.Text;
    using System.Net.Mail;

    public class Helper
    {
        /// <summary>
        /// Returns a new bitmap sized to the bounding box of the image turned clockwise by angle
        /// degrees. The source image is not disposed here.
        /// </summary>
        public static Bitmap Rotate(Image image, Double angle)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            Double w = image.Width;
            Double h = image.Height;

            // Degrees become radians and are wrapped into [0, 2π), so -90 becomes 3π/2 and 450
            // becomes π/2. The quadrant tests below rely on that range.
            Double rotate = angle * Math.PI / 180;
            while (rotate < 0)
            {
                rotate += 2 * Math.PI;
            }
            while (rotate >= 2 * Math.PI)
            {
                rotate -= 2 * Math.PI;
            }

            Double bottomX;
            Double rightY;
            Double leftY;
            Double topX;
            // The new width and height are sums of the projected sides, and the quadrant decides
            // whether w or h pairs with cos. Example: a 100x50 image at 45° gives bottomX = rightY
            // ≈ 70.71 and leftY = topX ≈ 35.36, so the sum is about 106.07 each way.
            if ((rotate >= 0 && rotate < Math.PI / 2) ||
                (rotate >= Math.PI && rotate < Math.PI * 1.5))
            {
                bottomX = Math.Abs(Math.Cos(rotate)) * w;
                rightY = Math.Abs(Math.Sin(rotate)) * w;
                leftY = Math.Abs(Math.Cos(rotate)) * h;
                topX = Math.Abs(Math.Sin(rotate)) * h;
            }
            else
            {
                bottomX = Math.Abs(Math.Sin(rotate)) * h;
                rightY = Math.Abs(Math.Cos(rotate)) * h;
                leftY = Math.Abs(Math.Sin(rotate)) * w;
                topX = Math.Abs(Math.Cos(rotate)) * w;
            }

            Double width = bottomX + topX;
            Double height = leftY + rightY;
            // Ceiling keeps fractional edges inside the bitmap, so 106.07 becomes 107. The corner
            // points below are truncated to Int32 instead.
            Int32 newWidth = (Int32)Math.Ceiling(width);
            Int32 newHeight = (Int32)Math.Ceiling(height);

            Bitmap rotatedImage = new Bitmap(newWidth, newHeight);

            using (Graphics g = Graphics.FromImage(rotatedImage))
            {
                Point[] destPoint;

                // DrawImage with three points maps the source's upper-left, upper-right and
                // lower-left corners to these positions, and GDI+ infers the fourth. Each quadrant
                // places those corners on the edges they touch. In the first quadrant the
                // upper-left corner sits on the top edge at topX, the upper-right on the right
                // edge at rightY, and the lower-left on the left edge at leftY.
                if (rotate >= 0 && rotate < Math.PI / 2)
                {
                    destPoint = new[] { new Point((Int32)topX, 0), 
                        new Point(newWidth, (Int32)rightY), 
                        new Point(0, (Int32)leftY) };
                }
                else if (rotate >= Math.PI / 2 && rotate < Math.PI)
                {
                    destPoint = new[] { new Point(newWidth, (Int32)rightY), 
                        new Point((Int32)bottomX, newHeight), new Point((Int32)topX, 0) };
                }
                else if (rotate >= Math.PI && rotate < Math.PI * 1.5)
                {
                    destPoint = new[] { new Point((Int32)bottomX, newHeight), 
                        new Point(0, (Int32)leftY), new Point(newWidth, (Int32)rightY) };
                }
                else
                {
                    destPoint = new[] { new Point(0, (Int32)leftY), 
                        new Point((Int32)topX, 0), new Point((Int32)bottomX, newHeight) };
                }

                g.DrawImage(image, destPoint);
            }

            return rotatedImage;
        }

        /// <summary>
        /// Overload with no letter spacing and no wrapping.
        /// </summary>
        public static Bitmap CreateText (String text, TextTransform transform, FontFamily font, Int32 size, FontStyle style, Color color, Color bgColor, Int32 rotate)
        {
            return CreateText(text, transform, font, size, style, color, bgColor, rotate, 0, null);
        }

        /// <summary>
        /// Draws the text and returns a bitmap the caller owns. Spacing adds pixels after each
        /// character. When maxWidth is set, it fixes the bitmap width and word-wraps the text into
        /// lines.
        /// </summary>
        public static Bitmap CreateText(String text, TextTransform transform, FontFamily font, Int32 size, FontStyle style, Color color, Color bgColor, Int32 rotate, Int32 spacing, Int32? maxWidth)
        {
            // Case changes before measuring, so the sizes match the drawn glyphs. ToLower and
            // ToUpper use the current culture's casing rules.
            if (transform == TextTransform.Lower)
            {
                text = text.ToLower();
            }
            else if (transform == TextTransform.Upper)
            {
                text = text.ToUpper();
            }

            // This 1x1 bitmap only supplies a Graphics for measuring, and its pixels are discarded
            // later.
            Bitmap image = new Bitmap(1, 1);
            Int32 width = 0;
            Int32 height = 0;
            Int32 lineHeight = 0;

            Font f = new Font(font, size, style, GraphicsUnit.Pixel);
            PointF pointF = new PointF(0, 0);
            StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
            List<String> textLines = new List<String>();
            Single spJump = 0;
            using (Graphics graphics = Graphics.FromImage(image))
            {
                // Measured sizes are truncated and padded by one pixel, so 57.6 becomes 58. The
                // height of the unwrapped text also serves as the step between lines when wrapping
                // and drawing.
                width = (Int32)graphics.MeasureString(text, f, pointF, stringFormat).Width + 1;
                height = (Int32)graphics.MeasureString(text, f, pointF, stringFormat).Height + 1;
                lineHeight = height;

                // spJump is the advance of one space: the width of "a a" minus "aa". A space
                // measured alone would count as a trailing space, which GenericTypographic leaves
                // out of the width.
                if (spacing != 0 || maxWidth != null)
                {
                    var spacedWidth = graphics.MeasureString("a a", f, new PointF(0, 0), stringFormat).Width;
                    spJump = spacedWidth - graphics.MeasureString("aa", f, new PointF(0, 0), stringFormat).Width;
                }

                // Each gap between characters gets the extra spacing, so "abc" with spacing 2 adds
                // 4 pixels. When maxWidth is set, this width is replaced anyway.
                if (spacing != 0) { width += (text.Length - 1) * spacing; }
                if (maxWidth != null)
                {
                    // With wrapping, the bitmap is exactly maxWidth wide, whatever the text
                    // measured.
                    width = maxWidth.Value;
                    // Each "<br />" becomes a standalone "\n" token once the text is split on
                    // single spaces, and that token forces a line break.
                    text = text.Replace("<br />", " \n ");
                    var lines = text.Split(' ');
                    String buffer = "";
                    Single bufferWidth = 0;
                    var i = 0;
                    // Greedy wrap: a word joins the buffer while buffer width + space advance +
                    // spacing + word width stays within maxWidth. That gap cost counts even for
                    // the first word of a line. Example with maxWidth 100, space 4, spacing 0:
                    // "hello" (30) and "world" (32) make "hello world" at 66. "wonderful" (60)
                    // would need 130, so "hello world" is emitted and "wonderful" starts the next
                    // line.
                    foreach (var line in lines)
                    {
                        // A break token emits the buffer even when it is empty, so consecutive
                        // breaks give blank lines. It still counts toward i.
                        if (line == "\n") { textLines.Add(buffer); buffer = ""; bufferWidth = 0; i++; continue; }
                        var m = graphics.MeasureString(line, f, new PointF(0, 0), stringFormat);
                        // A word's width includes the spacing between its own characters, which is
                        // (length - 1) × spacing.
                        var w = m.Width + (line.Length - 1) * spacing;
                        if (bufferWidth + spJump + spacing + w > maxWidth)
                        {
                            // A word wider than maxWidth on its own is broken by character.
                            // Filling continues from the current buffer plus a space, and each
                            // line that fills up is emitted. The remainder becomes the new buffer,
                            // so following words can join it.
                            if (w > maxWidth)
                            {
                                var nb = buffer + " ";
                                var nbw = bufferWidth + spJump + spacing;

                                foreach (var c in line)
                                {
                                    m = graphics.MeasureString(c.ToString(), f, new PointF(0, 0), stringFormat);
                                    Single cw = m.Width;
                                    // In this fit test, zero-width characters add no spacing.
                                    if (nbw + cw + (cw > 0 ? spacing : 0) > maxWidth)
                                    {
                                        textLines.Add(nb);
                                        nb = c.ToString();
                                        nbw = cw + spacing;
                                    }
                                    else
                                    {
                                        nb += c.ToString();
                                        nbw += cw + spacing;
                                    }
                                }
                                if (!String.IsNullOrEmpty(nb)) { buffer = nb; bufferWidth = nbw; }
                            }
                            else
                            {
                                // The buffer is emitted only if it holds text, and the word starts
                                // a fresh line.
                                if (!String.IsNullOrEmpty(buffer)) { textLines.Add(buffer); }
                                buffer = line;
                                bufferWidth = w;
                            }
                        }
                        else if (!String.IsNullOrEmpty(buffer))
                        {
                            buffer = buffer + " " + line;
                            bufferWidth += spJump + spacing + w;
                        }
                        else
                        {
                            buffer = line;
                            bufferWidth = w;
                        }

                        i++;
                        // i counts every token, breaks included, so it reaches lines.Length
                        // exactly at the last token, and the leftover buffer is emitted then.
                        if (i == lines.Length && !String.IsNullOrEmpty(buffer)) { textLines.Add(buffer); buffer = ""; bufferWidth = 0; }
                    }

                    // The height is one measured line height per emitted line.
                    height = textLines.Count * lineHeight;
                }
                else { textLines.Add(text); }
            }

            Bitmap measured = image;
            // The working bitmap is made at its final size, and the measuring bitmap is disposed
            // once copied. Clear below overwrites the copied pixels.
            image = new Bitmap(measured, new Size(width, height));
            measured.Dispose();
            using (Graphics graphics = Graphics.FromImage(image))
            using (SolidBrush brush = new SolidBrush(color))
            {
                // The background fills the whole bitmap first. With a transparent bgColor, only
                // glyph pixels get color.
                graphics.Clear(bgColor);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                PointF point = new PointF(0f, 0f);
                foreach (String line in textLines)
                {
                    // Without spacing, each line is drawn in one call. With spacing, characters
                    // are placed one at a time. A space advances by spJump + spacing, and any
                    // other character advances by its measured width + spacing, which matches the
                    // widths used when wrapping.
                    if (spacing == 0)
                    {
                        graphics.DrawString(line, f, brush, point, stringFormat);
                    }
                    else
                    {
                        foreach (var chr in line)
                        {
                            if (chr == ' ')
                            {
                                point = new PointF((point.X + spJump + spacing), point.Y);
                            }
                            else
                            {
                                graphics.DrawString(chr.ToString(), f, brush, point, stringFormat);
                                var x = point.X;
                                var s = graphics.MeasureString(chr.ToString(), f, point, stringFormat);
                                point = new PointF(x + s.Width + spacing, point.Y);
                            }
                        }
                    }

                    // Each line starts back at the left edge, one lineHeight lower.
                    point.X = 0;
                    point.Y = point.Y + lineHeight;
                }
                graphics.Flush();
            }
            // The Font and StringFormat created here are freed here. The FontFamily stays with the
            // caller.
            f.Dispose();
            stringFormat.Dispose();

            // Rotation comes last, on the finished bitmap, so the returned size is the rotated
            // bounding box. The unrotated bitmap is disposed after copying.
            if (rotate != 0)
            {
                Bitmap rotated = Rotate(image, rotate);
                image.Dispose();
                return rotated;
            }

            return image;
        }

        /// <summary>
        /// Case change applied to the text before measuring. None leaves the text as given.
        /// </summary>
        public enum TextTransform
        {
            None = 0,
            Upper = 1,
            Lower = 2
        }

        /// <summary>
        /// Sterk Font XML.
        /// </summary>
        public class FontXml
        {
            /// <summary>
            /// Font van font.
            /// </summary>
            public FontFamily Font { get; private set; }

            /// <summary>
            /// Grootte van font.
            /// </summary>
            public Int32 Size { get; private set; }

            /// <summary>
            /// Stijl van font.
            /// </summary>
            public FontStyle Style { get; private set; }

            /// <summary>
            /// Kleur van font.
            /// </summary>
            public Color Color { get; private set; }

            /// <summary>
            /// Kleur van achtergrond.
            /// </summary>
            public Color BgColor { get; private set; }

            /// <summary>
            /// Draaiingshoek.
            /// </summary>
            public Int32 Rotate { get; private set; }

            /// <summary>
            /// Spatie tussen karakters.
            /// </summary>
            public Int32 Spacing { get; private set; }

            /// <summary>
            /// Maximale breedte per regel.
            /// </summary>
            public Int32? MaxWidth { get; private set; }

            /// <summary>
            /// Transformatie.
            /// </summary>
            public TextTransform Transform { get; private set; }

            /// <summary>
            /// Maakt nieuwe instantie.
            /// </summary>
            /// <param name="file">Font XML bestand</param>
            public FontXml(String file)
                : this(file, null)
            {
            }

            /// <summary>
            /// Maakt nieuwe instantie.
            /// </summary>
            /// <param name="file">Font XML bestand</param>
            /// <param name="queryString">QueryString</param>
            public FontXml(String file, NameValueCollection queryString)
            {
                // These defaults apply for any setting that neither the XML file nor the query
                // string provides. MaxWidth stays null, which means no wrapping.
                this.Font = new FontFamily("Verdana");
                this.Color = Color.Black;
                this.BgColor = Color.Transparent;
                this.Style = FontStyle.Regular;
                this.Size = 10;
                this.Rotate = 0;
                this.Spacing = 0;
                this.Transform = TextTransform.None;

                // Children of the root font element are applied in document order, so a later
                // element of the same name overwrites an earlier one. The exception is style,
                // which adds flags. For most settings, empty text skips the element through
                // continue and keeps the earlier value.
                XmlManager fontXml = new XmlManager(new FileInfo(file));
                foreach (XmlNode xml in fontXml.GetNodeList(@"/font/child::*"))
                {
                    switch (xml.Name)
                    {
                        case "file":
                            if (String.IsNullOrEmpty(xml.InnerText)) { continue; }
                            // The path goes through Server.MapPath, so it is read relative to the
                            // site and needs HttpContext.Current to be set. The first family in
                            // the loaded file becomes the font.
                            System.Drawing.Text.PrivateFontCollection col = new System.Drawing.Text.PrivateFontCollection();
                            col.AddFontFile(HttpContext.Current.Server.MapPath(xml.InnerText));
                            this.Font = col.Families[0];
                            break;
                        case "family":
                            if (String.IsNullOrEmpty(xml.InnerText)) { continue; }
                            this.Font = new FontFamily(xml.InnerText);
                            break;
                        case "size":
                            if (String.IsNullOrEmpty(xml.InnerText)) { continue; }
                            // Numeric settings go through Int32.Parse, so non-numeric text throws
                            // FormatException and the construction fails.
                            this.Size = Int32.Parse(xml.InnerText);
                            break;
                        case "spacing":
                            if (String.IsNullOrEmpty(xml.InnerText)) { continue; }
                            this.Spacing = Int32.Parse(xml.InnerText);
                            break;
                        case "maxWidth":
                            if (String.IsNullOrEmpty(xml.InnerText)) { continue; }
                            this.MaxWidth = Int32.Parse(xml.InnerText);
                            break;
                        case "rotate":
                            if (String.IsNullOrEmpty(xml.InnerText)) { continue; }
                            this.Rotate = Int32.Parse(xml.InnerText);
                            break;
                        case "style":
                            if (String.IsNullOrEmpty(xml.InnerText)) { continue; }
                            // Style names match case-insensitively, and "700" counts as bold.
                            // Unknown names are ignored.
                            switch (xml.InnerText.ToLower())
                            {
                                case "bold":
                                case "700":
                                    this.Style = this.Style | FontStyle.Bold;
                                    break;
                                case "italic":
                                    this.Style = this.Style | FontStyle.Italic;
                                    break;
                                case "strikeout":
                                    this.Style = this.Style | FontStyle.Strikeout;
                                    break;
                                case "underline":
                                    this.Style = this.Style | FontStyle.Underline;
                                    break;
                            }
                            break;
                        case "color":
                            // When the element has child elements, r, g and b are parsed into an
                            // opaque color. Otherwise the element text goes to
                            // ColorHelper.HexToColor.
                            if (xml.HasChildNodes)
                            {
                                this.Color = System.Drawing.Color.FromArgb(Int32.Parse(xml.ChildNode("r").InnerText), Int32.Parse(xml.ChildNode("g").InnerText), Int32.Parse(xml.ChildNode("b").InnerText));
                            }
                            else
                            {
                                this.Color = ColorHelper.HexToColor(xml.InnerText);
                            }
                            break;
                        case "bgColor":
                            if (xml.HasChildNodes)
                            {
                                this.BgColor = System.Drawing.Color.FromArgb(Int32.Parse(xml.ChildNode("r").InnerText), Int32.Parse(xml.ChildNode("g").InnerText), Int32.Parse(xml.ChildNode("b").InnerText));
                            }
                            else
                            {
                                this.BgColor = ColorHelper.HexToColor(xml.InnerText);
                            }
                            break;
                        case "transform":
                            if (!String.IsNullOrEmpty(xml.InnerText))
                            {
                                // Only upper and lower, in any case, change the transform. Other
                                // values keep the current one.
                                switch (xml.InnerText.ToLower())
                                {
                                    case "upper":
                                        this.Transform = TextTransform.Upper;
                                        break;
                                    case "lower":
                                        this.Transform = TextTransform.Lower;
                                        break;
                                }
                            }
                            break;
                    }
                }

                // Query keys are applied after the file, so they override it, and style again adds
                // flags rather than replacing them. Keys match case-sensitively, and any other key
                // is ignored.
                if (queryString != null)
                {
                    foreach (String key in queryString.Keys)
                    {
                        switch (key)
                        {
                            case "o1":
                                this.Font = new FontFamily(queryString[key]);
                                break;
                            case "o2":
                                // Every "px" is removed before parsing, so "14px" and "14" both
                                // give 14.
                                this.Size = Int32.Parse(queryString[key].Replace("px", ""));
                                break;
                            case "o3":
                                // These style names are comma-separated and, unlike the XML style,
                                // case-sensitive. "bold,italic" adds both flags, while "Bold" is
                                // ignored.
                                String[] styles = queryString[key].Split(",".ToCharArray());
                                for (Int32 i = 0; i < styles.Length; i++)
                                {
                                    switch (styles[i])
                                    {
                                        case "bold":
                                        case "700":
                                            this.Style = this.Style | FontStyle.Bold;
                                            break;
                                        case "italic":
                                            this.Style = this.Style | FontStyle.Italic;
                                            break;
                                        case "strikeout":
                                            this.Style = this.Style | FontStyle.Strikeout;
                                            break;
                                        case "underline":
                                            this.Style = this.Style | FontStyle.Underline;
                                            break;
                                    }
                                }
                                break;
                            case "o4":
                                this.Color = ColorHelper.HexToColor(queryString[key]);
                                break;
                            case "o5":
                                // The CSS spellings uppercase and lowercase are accepted too, in
                                // any case.
                                switch (queryString[key].ToLower())
                                {
                                    case "upper":
                                    case "uppercase":
                                        this.Transform = TextTransform.Upper;
                                        break;
                                    case "lower":
                                    case "lowercase":
                                        this.Transform = TextTransform.Lower;
                                        break;
                                }
                                break;
                            case "o6":
                                this.BgColor = ColorHelper.HexToColor(queryString[key]);
                                break;
                            case "o7":
                                this.Rotate = Int32.Parse(queryString[key]);
                                break;
                            case "o8":
                                this.Spacing = Int32.Parse(queryString[key]);
                                break;
                            case "o9":
                                this.MaxWidth = Int32.Parse(queryString[key]);
                                break;
                        }
                    }
                }
            }
        }
    }
}
