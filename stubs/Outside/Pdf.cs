// Stand-in for the ceTe DynamicPDF renderer (ceTe.DynamicPDF): a document of pages holding text
// labels, drawn as a minimal valid PDF (one Helvetica font, Latin-1 text; positions in points from
// the page's top left).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ceTe.DynamicPDF.PageElements;

namespace ceTe.DynamicPDF
{
    public abstract class PageElement
    {
    }

    public class Page
    {
        public Page()
            : this(612, 792)
        {
        }

        public Page(float width, float height)
        {
            Width = width;
            Height = height;
            Elements = new List<PageElement>();
        }

        public float Width { get; private set; }
        public float Height { get; private set; }
        public List<PageElement> Elements { get; private set; }
    }

    public class Document
    {
        public Document()
        {
            Pages = new List<Page>();
        }

        public List<Page> Pages { get; private set; }

        public byte[] Draw()
        {
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            var kids = new StringBuilder();
            foreach (var page in Pages)
            {
                var content = new StringBuilder();
                // Only Label elements reach the content stream, so any other PageElement added to
                // a page is left out of the output, whereas the real library draws every element
                // placed on a page.
                foreach (var label in page.Elements.OfType<Label>())
                {
                    content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1} {2} Td ({3}) Tj ET\n",
                        label.FontSize, label.X, page.Height - label.Y - label.FontSize, Escape(label.Text));
                }

                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Length {0} >>\nstream\n{1}endstream", latin1.GetByteCount(content.ToString()), content));
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>",
                    page.Width, page.Height, objects.Count));
                kids.AppendFormat("{0} 0 R ", objects.Count);
            }

            objects[1] = string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", kids, Pages.Count);

            using (var output = new MemoryStream())
            {
                var offsets = new List<long>();
                Write(output, latin1, "%PDF-1.4\n");
                for (var i = 0; i < objects.Count; i++)
                {
                    offsets.Add(output.Position);
                    Write(output, latin1, string.Format("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]));
                }

                var xref = output.Position;
                var table = new StringBuilder();
                table.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1);
                foreach (var offset in offsets)
                {
                    table.AppendFormat("{0:D10} 00000 n \n", offset);
                }

                table.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);
                Write(output, latin1, table.ToString());
                return output.ToArray();
            }
        }

        private static string Escape(string text)
        {
            var escaped = new StringBuilder();
            foreach (var c in text ?? string.Empty)
            {
                if (c == '(' || c == ')' || c == '\\')
                {
                    escaped.Append('\\');
                }

                escaped.Append(c > 255 || c < 32 ? '?' : c);
            }

            return escaped.ToString();
        }

        private static void Write(Stream output, Encoding encoding, string text)
        {
            var bytes = encoding.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace ceTe.DynamicPDF.PageElements
{
    public class Label : PageElement
    {
        public Label(string text, float x, float y, float width, float height, float fontSize = 12)
        {
            Text = text;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            FontSize = fontSize;
        }

        public string Text { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float FontSize { get; set; }
    }
}
