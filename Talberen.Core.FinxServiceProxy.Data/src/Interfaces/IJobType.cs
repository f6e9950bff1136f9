/*
 * Describes a job type by its numeric id, name and description.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface IJobType
    {

        string JobDescription { get; set; }

        string JobName { get; set; }

        int JobTypeId { get; set; }

    }
}
