/*
 * Holds a PDF as native Poppler and buffer pointers behind a disposable managed class. The
 * byte-array constructor sets default sizes and hands the data to Init, and GetPNG asks GetImage
 * for one page as PNG. Cleanup runs through clean from both Dispose and the finalizer.
 */
using System;

namespace libpdf {
  public partial class LibPdf : IDisposable
  {
    private unsafe Poppler.Document* document;
    private unsafe byte* rawData;
    private unsafe QByteArray* qRawData;
    private long width;
    private long height;
    private long numPages;

    public unsafe LibPdf(byte[] pdfFileData)
      {
        document = null;
        rawData = null;
        qRawData = null;
        width = 952;
        height = 1232;
        numPages = -1;
        Init(pdfFileData);
      }

    /// <summary>
    /// Leaves every pointer null, so clean has nothing to free if no document is ever loaded.
    /// </summary>
    public unsafe LibPdf()
      {
        document = null;
        rawData = null;
        qRawData = null;
      width = 952;
      height = 1232;
        numPages = -1;
      }

    public byte[] GetPNG(int pageNumber)
      {
        return GetImage(pageNumber, ImageType.PNG);
      }

    public long Width
      {
        get { return width; }
        set { width = value; }
      }

    public long Height
      {
        get { return height; }
        set { height = value; }
      }

    public long NumPages
      {
        get { return numPages; }
      }

    ~LibPdf()
      {
        clean();
      }

    /// <summary>
    /// Each pointer is nulled after release, so a second call skips it instead of freeing it twice.
    /// </summary>
    unsafe void clean()
      {
        // Clean up.
        if (document != null)
          {
            Module1.pm(document, 1u);
            document = null;
          }

        if (qRawData != null)
          {
            Module1.pn(qRawData, 1u);
            qRawData = null;
          }

        if (rawData != null)
          {
            Module1.delete((void*)rawData);
            rawData = null;
          }
      }

    /// <summary>
    /// Both branches release the same native memory, because none of the fields are managed
    /// objects.
    /// </summary>
    protected virtual void Dispose(bool disposing)
      {
        if (disposing)
          {
            clean();
          }
        else
          {
            clean();
          }
      }

    public void Dispose()
      {
        Dispose(true);
        // Skips the finalizer, whose clean call would only find null pointers after Dispose.
        GC.SuppressFinalize(this);
      }
  }
}
