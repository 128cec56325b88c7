/*
 * Declares callbacks for the start of a multi-page transaction, each processed page, and its end.
 */
namespace jp.sysavo.pdf
{
   using System;
   
   public interface PagesTransactionListener
	{
		void  transactionStarted();
		void  pageTransacted(System.String fileName, int i, int count);
		void  transactionFinished();
	}
}
