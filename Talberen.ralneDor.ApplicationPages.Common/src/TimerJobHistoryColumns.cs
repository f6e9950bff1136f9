/*
 * Column names for the timer job history.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct TimerJobHistoryColumns
	{
		public const string FileName = "FileName";
		public const string UserName = "UserName";
        public const string OPERATION = "OPERATION";
        /// <summary>
        /// These three values are upper case and contain spaces.
        /// </summary>
        public const string CREATEDBY = "CREATED BY";
        public const string REVIEWEDBY = "REVIEWED BY";
        public const string LASTRUNTIME = "LAST RUN TIME";
        public const string Message = "Message";
        public const string ProductName = "ProductName";
	  	public const string ProductId = "ProductId";
	}
}
