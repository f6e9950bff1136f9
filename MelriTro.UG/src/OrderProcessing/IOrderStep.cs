/*
 * One order step: an asynchronous Execute on a shared context, plus Revert.
 */
using System.Threading.Tasks;

namespace MelriTro.UG.OrderProcessing
{
    public interface IOrderStep
    {
        Task<bool> Execute(OrderProcessingContext orderContext);
        void Revert();
    }
}
