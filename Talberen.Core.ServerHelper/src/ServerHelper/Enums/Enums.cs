/*
 * Job types by run-later source, and the storage kinds for worker repositories.
 */
namespace Talberen.Core.ServerHelper.Enums
{

    public enum JobTypeEnum
    {
        RunLaterExcel = 0,
        RunLaterSQL,
    }

    public enum EnumWorkerRepository
    {
        SQLITE,
        SQL,
        File
    }


}
