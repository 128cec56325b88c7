using System;
using System.IO;
using System.Net.Http;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.codec;

namespace Sysavo.PDF {
    public static class LibPDFTools {
        /// <summary>An absolute URI stays as it is; anything else is a file path, made full.</summary>
        public static Uri ToUri(string url) {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri)) {
                return uri;
            }
            return new Uri(Path.GetFullPath(url));
        }

        public static byte[] GetBytes(Uri uri) {
            if (uri.IsFile) {
                return File.ReadAllBytes(uri.LocalPath);
            }
            using (var client = new HttpClient()) {
                return client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            }
        }

        public static ImageFileType GetImageFileType(byte[] b) {
            if (StartsWith(b, 0x25, 0x50, 0x44, 0x46)) { // "%PDF"
                return ImageFileType.PDF;
            }
            if (StartsWith(b, 0x49, 0x49, 0x2A, 0x00) || StartsWith(b, 0x4D, 0x4D, 0x00, 0x2A)) {
                return ImageFileType.TIFF;
            }
            return ImageFileType.Other;
        }

        private static bool StartsWith(byte[] b, params byte[] head) {
            return b.AsSpan().StartsWith(head);
        }

        /// <summary>
        /// Opens the PDF, asking the listener for a password while it needs one, or while it
        /// did not open with full permissions when fullPermissions asks for them.
        /// </summary>
        public static PdfReader CreatePdfReader(byte[] b, QueryPassword listener, bool fullPermissions) {
            byte[] password = null;
            while (true) {
                try {
                    var reader = new PdfReader(b, password);
                    if (!fullPermissions || reader.IsOpenedWithFullPermissions) {
                        return reader;
                    }
                    reader.Close();
                } catch (BadPasswordException) {
                }
                password = listener == null ? null : listener();
                if (password == null) {
                    throw new BadPasswordException("The PDF needs a password that opens it with full permissions.");
                }
            }
        }

        public static PdfReader CreatePdfReaderFromImage(byte[] b, Rectangle bounds, Margins margins) {
            return CreatePdfReaderFromImages(new[] { Image.GetInstance(b) }, bounds, margins);
        }

        /// <summary>One page per frame of the TIFF.</summary>
        public static PdfReader CreatePdfReaderFromTiff(byte[] b, Rectangle bounds, Margins margins) {
            var ra = new RandomAccessFileOrArray(b);
            var images = new Image[TiffImage.GetNumberOfPages(ra)];
            for (int i = 0; i < images.Length; i++) {
                images[i] = TiffImage.GetTiffImage(ra, i + 1);
            }
            return CreatePdfReaderFromImages(images, bounds, margins);
        }

        /// <summary>
        /// Each page is the bounds, with the image scaled to fit inside the margins, or without
        /// bounds the image's size plus the margins.
        /// </summary>
        private static PdfReader CreatePdfReaderFromImages(Image[] images, Rectangle bounds, Margins m) {
            var ms = new MemoryStream();
            var document = new Document();
            PdfWriter.GetInstance(document, ms);
            foreach (var image in images) {
                var page = bounds ?? new Rectangle(image.Width + m.Left + m.Right, image.Height + m.Top + m.Bottom);
                image.ScaleToFit(page.Width - m.Left - m.Right, page.Height - m.Top - m.Bottom);
                image.SetAbsolutePosition(m.Left, page.Height - m.Top - image.ScaledHeight);
                document.SetPageSize(page);
                if (document.IsOpen()) {
                    document.NewPage();
                } else {
                    document.Open();
                }
                document.Add(image);
            }
            document.Close();
            return new PdfReader(ms.ToArray());
        }
    }
}
