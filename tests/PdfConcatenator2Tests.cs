/*
 * Exercises PdfConcatenator2 end to end. Each test writes small PDFs, images or TIFFs into a
 * temporary folder and concatenates them into memory through Concat. It then reads the result back
 * with PdfReader to check page widths, bookmarks, encryption, viewer preferences and form fields.
 * MakePdf encodes each page's number in its width, so Widths shows which source pages landed
 * where. Outline flattens a bookmark tree into one comparable string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using iTextSharp.text;
using iTextSharp.text.pdf;
using Sysavo.PDF;
using Xunit;

public class PdfConcatenator2Tests {
    /// <summary>
    /// One folder serves every test, so files with the same name, such as "five" or "plain",
    /// overwrite each other.
    /// </summary>
    static readonly string Dir = Directory.CreateTempSubdirectory("sysavo").FullName;
    // A 2x1 grey PNG, and a TIFF of two frames, 2x1 and 3x1.
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAAAAADRSSBWAAAAC0lEQVR4nGNg+A8AAQIBAEK+vGgAAAAASUVORK5CYII=");
    static readonly byte[] Tiff = Convert.FromBase64String("SUkqAAgAAAAIAAABAwABAAAAAgAAAAEBAwABAAAAAQAAAAIBAwABAAAACAAAAAMBAwABAAAAAQAAAAYBAwABAAAAAQAAABEBBAABAAAAbgAAABYBAwABAAAAAQAAABcBBAABAAAAAgAAAHAAAACAgAgAAAEDAAEAAAADAAAAAQEDAAEAAAABAAAAAgEDAAEAAAAIAAAAAwEDAAEAAAABAAAABgEDAAEAAAABAAAAEQEEAAEAAADWAAAAFgEDAAEAAAABAAAAFwEEAAEAAAADAAAAAAAAAICAgA==");

    /// <summary>
    /// Page i is width + i points wide; with outlines, bookmark "Pi" goes to page i. A user
    /// password encrypts it with the owner password "owner"; setup runs once it is open.
    /// </summary>
    static string MakePdf(string name, int pages, int width = 100, bool outlines = false, string userPassword = null, Action<PdfWriter> setup = null) {
        var path = Path.Combine(Dir, name + ".pdf");
        using (var stream = File.Create(path)) {
            // The first page is width + 1 wide, matching width + i for the later pages.
            var document = new Document(new Rectangle(width + 1, 500));
            var writer = PdfWriter.GetInstance(document, stream);
            if (userPassword != null) {
                // Permissions 0 grant nothing, so the user password opens the file with limited
                // rights, and only "owner" gives full permissions.
                writer.SetEncryption(Encoding.ASCII.GetBytes(userPassword), Encoding.ASCII.GetBytes("owner"), 0, PdfWriter.STANDARD_ENCRYPTION_128);
            }
            document.Open();
            // setup gets the already opened writer, which the form test uses to add its field.
            setup?.Invoke(writer);
            var marks = new List<System.util.INullValueDictionary<string, object>>();
            for (int i = 1; i <= pages; i++) {
                if (i > 1) {
                    document.SetPageSize(new Rectangle(width + i, 500));
                    document.NewPage();
                }
                document.Add(new Paragraph("page " + i));
                // "i Fit" is the page form SimpleBookmark uses, which Outline later prints.
                marks.Add(new System.util.NullValueDictionary<string, object> { ["Title"] = "P" + i, ["Action"] = "GoTo", ["Page"] = i + " Fit" });
            }
            if (outlines) {
                // Bookmarks are attached only when asked, so other files have none to copy.
                writer.Outlines = marks;
            }
            document.Close();
        }
        return path;
    }

    static string MakeFile(string name, byte[] content) {
        var path = Path.Combine(Dir, name);
        File.WriteAllBytes(path, content);
        return path;
    }

    static byte[] Concat(Action<PdfConcatenator2> append, PdfEncryptInfo encrypt = null, int viewerPreference = 0) {
        var ms = new MemoryStream();
        // Disposing closes the document, which finishes the output before the bytes are read.
        using (var concatenator = new PdfConcatenator2(ms, encrypt, viewerPreference)) {
            append(concatenator);
        }
        // ToArray still works if closing the document also closed the MemoryStream.
        return ms.ToArray();
    }

    static float[] Widths(PdfReader reader) {
        // For example, a three-page MakePdf file of width 100 gives [101, 102, 103].
        return Enumerable.Range(1, reader.NumberOfPages).Select(p => reader.GetPageSize(p).Width).ToArray();
    }

    /// <summary>
    /// Prints Title:Page with any children in brackets, for example "second:3 Fit[P1:3 Fit, P3:4
    /// Fit]".
    /// </summary>
    static string Outline(IList<System.util.INullValueDictionary<string, object>> marks) {
        return string.Join(", ", marks.Select(m => m["Title"] + ":" + m["Page"]
            + (m.ContainsKey("Kids") ? "[" + Outline((IList<System.util.INullValueDictionary<string, object>>)m["Kids"]) + "]" : "")));
    }

    [Fact]
    public void JoinsWholeFilesAndRanges() {
        var a = MakePdf("a", 3, 100);
        var b = MakePdf("b", 4, 200);
        var output = new PdfReader(Concat(c => {
            c.Append(a, null, false, false);
            c.Append(b, 2, 3, false, false);
        }));
        // a gives 101 to 103, and b's pages 2 and 3 give 202 and 203, so the two-int overload
        // takes an inclusive range.
        Assert.Equal(new float[] { 101, 102, 103, 202, 203 }, Widths(output));
    }

    /// <summary>
    /// Ranges are start,end pairs. With -1 as the last page, {-2,-1} is pages 4 and 5. {0,9} still
    /// gives all five pages. A reversed pair such as 4,2 selects nothing, and a trailing unpaired 5
    /// is ignored. Overlapping pairs 2–3 and 1–2 give each page once, in page order.
    /// </summary>
    [Theory]
    [InlineData(new[] { -2, -1 }, new float[] { 4, 5 })]
    [InlineData(new[] { 0, 9 }, new float[] { 1, 2, 3, 4, 5 })]
    [InlineData(new[] { 4, 2, 1, 1 }, new float[] { 1 })]
    [InlineData(new[] { 2, 3, 1, 2, 5 }, new float[] { 1, 2, 3 })]
    public void PageRangeRules(int[] range, float[] pages) {
        // Width 0 makes page i exactly i wide, so the widths read as page numbers.
        var file = MakePdf("five", 5, 0);
        Assert.Equal(pages, Widths(new PdfReader(Concat(c => c.Append(file, range, false, false)))));
    }

    [Fact]
    public void NoSelectedPageWritesNothing() {
        var file = MakePdf("five", 5);
        // The reversed pair selects no page, and the expected output is zero bytes, not an empty
        // PDF.
        Assert.Empty(Concat(c => c.Append(file, new[] { 3, 1 }, true, true)));
    }

    [Fact]
    public void BookmarkPerFileHoldsCopiedBookmarksShiftedAndDropped() {
        var a = MakePdf("first", 2);
        var b = MakePdf("second", 3, outlines: true);
        var output = new PdfReader(Concat(c => {
            c.Append(a, null, true, false);
            c.Append(b, new[] { 1, 1, 3, 3 }, true, true);
        }));
        // a fills pages 1 and 2, and b's pages 1 and 3 become pages 3 and 4. So P1 moves to 3 and
        // P3 to 4, P2 is dropped because its page was not taken, and "second" points at its first
        // page, 3.
        Assert.Equal("first:1 Fit, second:3 Fit[P1:3 Fit, P3:4 Fit]", Outline(SimpleBookmark.GetBookmark(output)));
    }

    [Fact]
    public void CopiedBookmarksWithoutFileBookmarkGoToTopLevel() {
        var a = MakePdf("first", 2);
        var b = MakePdf("second", 2, outlines: true);
        var output = new PdfReader(Concat(c => {
            c.Append(a, null, false, false);
            c.Append(b, null, false, true);
        }));
        // With no per-file bookmark, P1 and P2 shift by a's two pages and sit at the top level.
        Assert.Equal("P1:3 Fit, P2:4 Fit", Outline(SimpleBookmark.GetBookmark(output)));
    }

    [Theory]
    [InlineData(40)]
    [InlineData(128)]
    public void EncryptsOutput(int length) {
        var file = MakePdf("plain", 1);
        var bytes = Concat(c => c.Append(file, null, false, false),
            new PdfEncryptInfo { encryptionLength = length, userPassword = "user", ownerPassword = "owner", permissions = PdfWriter.ALLOW_PRINTING });
        // Without a password the file must not open, since a user password is set.
        Assert.Throws<BadPasswordException>(() => new PdfReader(bytes));
        var output = new PdfReader(bytes, Encoding.ASCII.GetBytes("user"));
        Assert.Equal(length == 128, output.Is128Key());
        // Masking with printing and copy checks that printing is granted and copying is not.
        Assert.Equal(PdfWriter.ALLOW_PRINTING, output.Permissions & (PdfWriter.ALLOW_PRINTING | PdfWriter.ALLOW_COPY));
    }

    [Fact]
    public void RefusesOtherEncryptionLengths() {
        Assert.Throws<ArgumentException>(() => new PdfConcatenator2(new MemoryStream(), new PdfEncryptInfo { encryptionLength = 56, ownerPassword = "owner" }));
    }

    [Fact]
    public void SetsViewerPreferences() {
        var file = MakePdf("plain", 1);
        var output = new PdfReader(Concat(c => c.Append(file, null, false, false), null, PdfWriter.PageModeUseOutlines));
        Assert.Equal(PdfName.Useoutlines, output.Catalog.GetAsName(PdfName.Pagemode));
    }

    [Fact]
    public void AsksForPasswordUntilItGivesFullPermissions() {
        var file = MakePdf("protected", 2, userPassword: "user");
        // "wrong" fails and "user" opens with limited rights only, so "owner" is needed for full
        // permissions, and all three answers should be used.
        var answers = new Queue<string>(new[] { "wrong", "user", "owner" });
        var output = new PdfReader(Concat(c => {
            c.PasswordListener = () => Encoding.ASCII.GetBytes(answers.Dequeue());
            c.Append(file, null, false, false);
        }));
        Assert.Empty(answers);
        Assert.Equal(2, output.NumberOfPages);
    }

    [Theory]
    [InlineData("user", null)]
    [InlineData("user", new[] { "wrong", null })]
    [InlineData("", null)]
    public void RefusesWhenNoPasswordOpensTheFile(string userPassword, string[] answers) {
        // In every case no answer reaches "owner". With no listener, or a listener that ends with
        // null, nothing grants full permissions. An empty user password still encrypts, so that
        // file opens only with limited rights.
        var file = MakePdf("protected", 2, userPassword: userPassword);
        var queue = answers == null ? null : new Queue<string>(answers);
        Assert.Throws<BadPasswordException>(() => Concat(c => {
            if (queue != null) {
                c.PasswordListener = () => { var a = queue.Dequeue(); return a == null ? null : Encoding.ASCII.GetBytes(a); };
            }
            c.Append(file, null, false, false);
        }));
    }

    [Fact]
    public void AppendsImagesFittedToBoundsAndMargins() {
        var png = MakeFile("image.png", Png);
        var margins = new Margins { Left = 10, Right = 10, Top = 10, Bottom = 10 };
        var output = new PdfReader(Concat(c => {
            c.Append(png, null, new PdfConcatenatorOption { PageSize = new Rectangle(300, 400), Margins = margins });
            c.Append(png, null, new PdfConcatenatorOption { Margins = margins });
        }));
        // Page 1 takes the 300 by 400 bounds, so its image sits at y = 400 - 10 - 140 = 250. Page
        // 2 has no bounds and is the 2-wide image plus 10 on each side, 22.
        Assert.Equal(new[] { 300f, 22f }, Widths(output));
        // That is the image's height of 1 plus top and bottom margins of 10.
        Assert.Equal(21f, output.GetPageSize(2).Height);
        // 280 wide inside the margins, so 140 high, and at the top-left margin.
        Assert.Contains("280 0 0 140 10 250 cm", Encoding.ASCII.GetString(output.GetPageContent(1)));
    }

    [Fact]
    public void AppendsEachTiffFrameAsAPage() {
        var tiff = MakeFile("scan.tif", Tiff);
        var output = new PdfReader(Concat(c => c.Append(tiff, null, true, false)));
        // Each frame becomes a page at its own size, and the one file bookmark, named without the
        // extension, points at page 1.
        Assert.Equal(new[] { 2f, 3f }, Widths(output));
        Assert.Equal("scan:1 Fit", Outline(SimpleBookmark.GetBookmark(output)));
    }

    [Fact]
    public void RefusesUnknownFiles() {
        var file = MakeFile("notes.txt", Encoding.ASCII.GetBytes("not an image"));
        // The text is typed Other by its leading bytes and is expected to fail with IOException.
        Assert.Throws<IOException>(() => Concat(c => c.Append(file, null, false, false)));
    }

    [Fact]
    public void CopiesFormFields() {
        // setup adds a text field named "name" on the open writer, and the output must keep it
        // among its form fields.
        var file = MakePdf("form", 1, setup: w => w.AddAnnotation(new TextField(w, new Rectangle(10, 10, 90, 30), "name").GetTextField()));
        var output = new PdfReader(Concat(c => c.Append(file, null, false, false)));
        Assert.Contains("name", output.AcroFields.Fields.Keys);
    }

    [Theory]
    [InlineData("%PDF-1.4", ImageFileType.PDF)]
    [InlineData("II*\0", ImageFileType.TIFF)]
    [InlineData("MM\0*", ImageFileType.TIFF)]
    [InlineData("\u0089PNG", ImageFileType.Other)]
    [InlineData("", ImageFileType.Other)]
    public void TellsFileTypeByLeadingBytes(string head, ImageFileType type) {
        Assert.Equal(type, LibPDFTools.GetImageFileType(Encoding.Latin1.GetBytes(head)));
    }
}
