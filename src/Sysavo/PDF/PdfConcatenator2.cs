/*
 * Builds one output PDF from PDF, TIFF or other image sources, copying chosen pages through
 * iTextSharp's PdfSmartCopy. Each Append call turns a source into a PdfReader and marks the pages
 * it wants. The first call that selects any page opens the document and writer. Each call can then
 * add outline entries, offset by the running output page counter, copy its pages and copy any
 * AcroForm. Outlines gathered across calls are attached only in Dispose, just before the writer is
 * closed, so Dispose has to follow the last Append.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using iTextSharp.text.pdf;

namespace Sysavo.PDF {
    /// <summary>
    /// Returns password bytes; CreatePdfReader passes it to LibPDFTools.CreatePdfReader when the
    /// source is a PDF.
    /// </summary>
    public delegate byte[] QueryPassword();

    public class PdfConcatenator2 : PdfConcatenatorBase {
        public QueryPassword PasswordListener { get; set; }
        /// <summary>
        /// Set by the first Append that selects a page; later calls reuse that document and writer,
        /// so the page size and encryption come from that first call.
        /// </summary>
        private bool opened = false;
        private PdfCopy writer;
        /// <summary>
        /// Stays null until an Append asks for outlines; from then on it collects the top-level
        /// entries of every later call, and Dispose hands it to the writer.
        /// </summary>
        private IList<System.util.INullValueDictionary<string, object>> bookmarks = null;

        public PdfConcatenator2(Stream outStream) : this(outStream, null, 0) {
        }

        public PdfConcatenator2(Stream outStream, PdfEncryptInfo encryptInfo) : this(outStream, encryptInfo, 0) {
        }

        public PdfConcatenator2(Stream outStream, int viewerPreference) : this(outStream, null, viewerPreference) {
        }

        /// <summary>
        /// 1-based number of the next output page; it goes up once per copied page.
        /// </summary>
        private int currPageNum = 1;

        public PdfConcatenator2(Stream outStream, PdfEncryptInfo encryptInfo, int viewerPreference) {
            // With no encryption info, null passwords and zero length and permissions go to Setup.
            if (encryptInfo == null) {
                this.Setup(outStream, 0, null, null, 0, viewerPreference);
            } else {
                this.Setup(outStream, encryptInfo.encryptionLength, encryptInfo.userPassword, encryptInfo.ownerPassword, encryptInfo.permissions, viewerPreference);
            }
        }

        /// <summary>
        /// Negative numbers count from the end: with 10 pages, -1 gives 10 and -2 gives 9. Zero
        /// and values before the first page become 1, and values past the end become the last page.
        /// </summary>
        private static int NormPageNum(int n, int numberOfPages) {
            if (n < 0) {
                n = numberOfPages + 1 + n;
            }
            if (n <= 0) { n = 1; }
            if (n > numberOfPages) { n = numberOfPages; }
            return n;
        }

        public void Append(string url, int startPage, int lastPage, bool addOutlines, bool copyOutlines) {
            Append(url, new int[] { startPage, lastPage }, addOutlines, copyOutlines);
        }

        public void Append(string url, int[] pageRange, bool addOutlines, bool copyOutlines) {
            Append(url, pageRange, new PdfConcatenatorOption() { AddOutlines = addOutlines, CopyOutlines = copyOutlines });
        }
        /// <summary>
        /// pageRange is read as (start, end) pairs and a trailing odd element is ignored. With 10
        /// pages, {1, 3, -2, -1} selects 1-3 and 9-10. A reversed pair selects nothing, and
        /// overlapping pairs still copy a page only once.
        /// </summary>
        public void Append(string url, int[] pageRange, PdfConcatenatorOption option) {
            var addOutlines = option.AddOutlines;
            var copyOutlines = option.CopyOutlines;

            PdfReader reader = CreatePdfReader(url, option);

            reader.ConsolidateNamedDestinations();

            var numberOfPages = reader.NumberOfPages;

            // Indexed 1..numberOfPages; slot 0 is unused.
            bool[] pflag = new bool[numberOfPages + 1];
            if (pageRange == null) {
                pageRange = new int[] {1, numberOfPages};
            }
            int pos;
            for (int k = 0; k < pageRange.Length / 2; k++) {
                int start = NormPageNum(pageRange[k * 2], numberOfPages);
                int end = NormPageNum(pageRange[k * 2 + 1], numberOfPages);
                for (int p = start; p <= end; p++)
                    pflag[p] = true;
            }
            int firstPage = 0;
            for (pos = 1; pos <= numberOfPages; pos++) {
                if (pflag[pos]) {
                    firstPage = pos;
                    break;
                }
            }
            // With nothing selected the call returns before it opens the writer or touches
            // outlines, so this source adds nothing.
            if (firstPage == 0)
                return;
            if (!opened) {
                opened = true;
                document = new iTextSharp.text.Document(reader.GetPageSizeWithRotation(firstPage));
                writer = new PdfSmartCopy(document, outStream);
                if (ownerPassword != null) {
                    // Both passwords are encoded as ASCII.
                    byte[] userPasswordBytes = userPassword == null ? null : Encoding.ASCII.GetBytes(userPassword);
                    writer.SetEncryption(userPasswordBytes, Encoding.ASCII.GetBytes(ownerPassword), permissions, encryptionStrength);
                }
                writer.ViewerPreferences = viewerPreference;
                document.Open();
            }

            if (bookmarks == null) {
                if (addOutlines || copyOutlines) {
                    bookmarks = new List<System.util.INullValueDictionary<string, object>>();
                }
            }
            if (bookmarks != null) {
                System.util.INullValueDictionary<string, object> fileOutlineDict = null;

                if (addOutlines) {
                    fileOutlineDict = new System.util.NullValueDictionary<string, object>();
                    fileOutlineDict["Title"] = Path.GetFileNameWithoutExtension(url);
                    fileOutlineDict["Action"] = "GoTo";
                    // No pages of this source have been added yet, so currPageNum is still the
                    // output page where the source starts.
                    fileOutlineDict["Page"] = currPageNum.ToString() + " " + option.FittingStyle;
                }
                if (copyOutlines) {
                    IList<System.util.INullValueDictionary<string, object>> nl = SimpleBookmark.GetBookmark(reader);
                    if (nl != null) {
                        int[] tmppages = new int[2];
                        int[] actions = new int[2];
                        actions[1] = numberOfPages;

                        // Goes from the last page down, so removing page k and shifting the
                        // entries for k+1..numberOfPages down by one leaves the lower pages still
                        // to visit unchanged. With 5 pages and page 2 unselected, entries on page
                        // 2 are dropped and entries on pages 3-5 move to 2-4.
                        for (int k = numberOfPages; k > 0; k--) {
                            if (!pflag[k]) {
                                tmppages[0] = tmppages[1] = k;
                                actions[0] = k + 1;
                                SimpleBookmark.EliminatePages(nl, tmppages);
                                SimpleBookmark.ShiftPageNumbers(nl, -1, actions);
                            }
                        }
                        // Moves the entries to their output position: if 7 pages are already
                        // written, currPageNum is 8 and source page 1 becomes 8.
                        SimpleBookmark.ShiftPageNumbers(nl, currPageNum - 1, null);
                        // Without a file entry the copied outlines go in at top level; otherwise
                        // they nest under it as Kids.
                        if (fileOutlineDict == null) {
                            foreach (System.util.INullValueDictionary<string, object> d in nl) {
                                bookmarks.Add(d);
                            }
                        } else {
                            fileOutlineDict["Kids"] = nl;
                        }
                    }
                }
                if (fileOutlineDict != null) {
                    bookmarks.Add(fileOutlineDict);
                }
            }

            // Pages are copied in source order, whatever order the pairs in pageRange had.
            for (pos = firstPage; pos <= numberOfPages; ++pos) {
                if (pflag[pos]) {
                    PdfImportedPage page = writer.GetImportedPage(reader, pos);
                    writer.AddPage(page);
                    currPageNum++;
                }
            }
            PrAcroForm form = reader.AcroForm;
            if (form != null) {
                writer.CopyAcroForm(reader);
            }
        }

        /// <summary>
        /// Reads the whole source into memory and picks a reader by the detected type. TIFF and
        /// other types use the option's bounds and margins.
        /// </summary>
        private PdfReader CreatePdfReader(string url, PdfConcatenatorOption option) {
            // streamを一発でReaderに渡せないのはメモリ効率悪い...
            byte[] b = LibPDFTools.GetBytes(LibPDFTools.ToUri(url));
            switch(LibPDFTools.GetImageFileType(b)) {
            case ImageFileType.TIFF:
                return LibPDFTools.CreatePdfReaderFromTiff(b, option.GetBounds(), option.Margins);
            case ImageFileType.PDF:
                return LibPDFTools.CreatePdfReader(b, this.PasswordListener, true);
            default:
                // 画像もしくは未知のファイル
                return LibPDFTools.CreatePdfReaderFromImage(b, option.GetBounds(), option.Margins);
            }
        }

        public override void Dispose() {
            // bookmarks is only created after the writer exists, so writer is not null here. The
            // outlines must be set before Close.
            if (bookmarks != null) {
                writer.Outlines = bookmarks;
            }
            if (writer != null) {
                writer.Close();
            }
            base.Dispose();
        }
    }
}
