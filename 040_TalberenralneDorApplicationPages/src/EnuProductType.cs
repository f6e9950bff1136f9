using System;

namespace Talberen.ralneDor.ApplicationPages.Common
{
    /// <summary>
    /// Defines the Product Type.
    /// </summary>
    public enum EnuProductType
    {
        /// <summary>
        /// Values 1001 to 1007 run in sequence: RunShuttle is 1002 and queryShuttle is 1003, the
        /// values used as PID in page URLs.
        /// </summary>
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
        All = 0,
        Transaction, TransactionStandAlone, TransactionServer, TransactionDesigner,
        Query, QueryStandAlone, QueryServer, QueryDesigner, DataRequestor, SharePoint, SQL,
        Tx = TransactionShuttle,
        Transact = TransactionShuttle,
        Excell = TransactionShuttle,
        SERVER_POLICY = TransactionShuttle,
        Transaction_User = TransactionShuttle,
        ShuttleConnect = TransactionShuttle,
        TxRunner = RunShuttle,
        ShuttleQs = queryShuttle,
        QstartUp = queryShuttle,
        Queries = queryShuttle,
        CentralShuttleQS = queryShuttle,
        Query_User = queryShuttle,
        QsRunner = xShuttle,
        Central = ralneDor,
        TxDeveloper = 1101,
        TxDevelopers = TxDeveloper,
        Transaction_Developer = TxDeveloper,
        ShuttleQsDeveloper = 1103,
        QsDevelopers = ShuttleQsDeveloper,
        Query_Developer = ShuttleQsDeveloper,
        Scheduled_Import = 1201,
        Scheduled_Export,
        ralneDorServerEnterprise = 5101
    }
}
