namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// Product ids of queued jobs (TimerJobQueueing.ProductId); the timer job runs the
	/// transaction (1001), query (1003) and CENTRAL (5001) queues. A data file posted on the
	/// server is a transaction job.
	/// </summary>
	public enum ProductId
	{
		Transaction = 1001,
		TransactionServer = Transaction,
		Query = 1003,
		CentralAdmin = 5001,
		Reviewer = 5006,
		// Jobs of the Excel client and of the data review are queued as transaction jobs.
		WinEDT = Transaction,
		SPDataReview = Transaction
	}
}
