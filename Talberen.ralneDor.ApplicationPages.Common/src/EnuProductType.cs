/*
 * Assigns numeric product codes in bands: TransactionShuttle through TalberenRunner are 1001 to
 * 1007, Workflow is 2001, and ralneDor through Reviewer are 5001 to 5006.
 */
using System;

namespace Talberen.ralneDor.ApplicationPages.Common
{
    /// <summary>
    /// Defines the Product Type.
    /// </summary>
    public enum EnuProductType
    {
        TransactionShuttle = 1001,
        RunShuttle, queryShuttle, xShuttle, TalberenForms, TalberenDirect, TalberenRunner,
        Workflow = 2001,
        /// <summary>
        /// TalberenStudio through Reviewer are 5002 to 5006 by implicit numbering.
        /// </summary>
        ralneDor = 5001,
        TalberenStudio,
        EnterpriseStudio,
        Professional,
        Standard,
        Reviewer,
        /// <summary>
        /// All restarts numbering at 0, so Transaction through SQL are 1 to 11. TransactionShuttle
        /// (1001) and queryShuttle (1003) match the PID query strings in AppPagesUrl.
        /// </summary>
        All = 0,
        Transaction, TransactionStandAlone, TransactionServer, TransactionDesigner,
        Query, QueryStandAlone, QueryServer, QueryDesigner, DataRequestor, SharePoint, SQL,
        TxDeveloper = 1101,
        ShuttleQsDeveloper = 1103,
        Scheduled_Import = 1201,
        Scheduled_Export,
        ralneDorServerEnterprise = 5101
    }
}
