/*
 * Splits a PDF into single-page PDF files in a directory and returns their absolute paths in page
 * order. A password callback set beforehand through setPasswordListener is passed to the reader
 * when split opens the source. For each page, split builds a file name from the prefix and a
 * zero-padded page number. It then trims the bookmark outline to that page, renumbers the outline
 * to page 1, and copies the page into a new document. The two-argument overload uses an empty
 * prefix.
 */
namespace jp.sysavo.pdf
{
   using System;
   
   
   /// <summary> Split the pdf.</summary>
   public class PdfSplitter
   {
      public PdfSplitter()
		{
			passwordListener = null;
		}
      
      public virtual void  addListener(PagesTransactionListener listener)
		{
			this.listener = listener;
		}
      
      private com.lowagie.text.pdf.PdfReader.PasswordListener passwordListener;
      public virtual void  setPasswordListener(com.lowagie.text.pdf.PdfReader.PasswordListener listener)
		{
			passwordListener = listener;
		}
      
      private PagesTransactionListener listener;
      [com.ms.vjsharp.cor.JavaThrownExceptions("2;java/io/IOException;com/lowagie/text/DocumentException;")]
      public virtual System.String[] split(System.String pdfFile, System.String splittedPdfFilesDir, System.String prefixOfFileName)
      {
			com.lowagie.text.pdf.PdfReader reader = new com.lowagie.text.pdf.PdfReader(pdfFile, passwordListener);
			reader.consolidateNamedDestinations();
			global::java.util.List bookmarks = com.lowagie.text.pdf.SimpleBookmark.getBookmark(reader);
			int numOfPages = reader.getNumberOfPages();
			
			System.String[] files = new System.String[numOfPages];

			// This creates any missing parent directories and does nothing if the directory
			// already exists.
			System.IO.Directory.CreateDirectory(splittedPdfFilesDir);
			
			// The page numbers are padded to the digit count of the page total, so the names sort
			// in page order. For example, with 120 pages the length is 3, so page 7 becomes
			// "00000000007" and is cut to "007", giving prefix + "007.pdf".
			int lengthOfNumOfPages = numOfPages.ToString().Length;
			for (int i = 1; i <= numOfPages; i ++)
			{
				System.String num = "0000000000" + i;
				System.String lowerStr = num.Substring(num.Length - lengthOfNumOfPages);
				System.String fileName = new global::java.io.File(splittedPdfFilesDir, prefixOfFileName + lowerStr + ".pdf").getAbsolutePath();
				files[i - 1] = fileName;

				global::java.util.List newBookmarks = null;
				if (bookmarks != null)
				{
					// The bookmarks are read again for each page, since eliminatePages and
					// shiftPageNumbers change the maps in place and a shallow copy would share them.
					newBookmarks = com.lowagie.text.pdf.SimpleBookmark.getBookmark(reader);
					// These are two ranges, 1..i-1 and i+1..numOfPages, which remove the bookmarks
					// that point to any page other than i.
					int[] eliminatedPages = new int[]{1, i - 1, i + 1, numOfPages};
					com.lowagie.text.pdf.SimpleBookmark.eliminatePages(newBookmarks, eliminatedPages);
					int[] pageRange = new int[]{i, i};
					// This shifts page i by 1-i so that it becomes page 1. For example, for i=5
					// the shift is -4.
					com.lowagie.text.pdf.SimpleBookmark.shiftPageNumbers(newBookmarks, 1 - i, pageRange);
				}
				
				// Using the rotated page size keeps the output page in the same orientation as the
				// source.
				com.lowagie.text.Document doc = new com.lowagie.text.Document(reader.getPageSizeWithRotation(i));
				global::java.io.FileOutputStream outStream = new global::java.io.FileOutputStream(fileName);
				try
				{
					com.lowagie.text.pdf.PdfCopy writer = new com.lowagie.text.pdf.PdfCopy(doc, outStream);
					doc.open();
					com.lowagie.text.pdf.PdfImportedPage page = writer.getImportedPage(reader, i);
					writer.addPage(page);
					if (newBookmarks != null)
					{
						writer.setOutlines(newBookmarks);
					}
					writer.close();
				}
				finally
				{
					outStream.close();
					doc.close();
				}
			}
			
			return files;
		}
      [com.ms.vjsharp.cor.JavaThrownExceptions("2;java/io/IOException;com/lowagie/text/DocumentException;")]
      public virtual System.String[] split(System.String pdfFile, System.String splittedPdfFilesDir)
		{
			return split(pdfFile, splittedPdfFilesDir, "");
		}
   }
}
