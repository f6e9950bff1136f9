/*
 * Implements IWFService explicitly, so these methods can be called only through an IWFService
 * reference. Starting a process asks the injected IUGService whether the user exists.
 */
using System.Threading.Tasks;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.WF.Services
{
    public class WFService :IWFService
    {
        private readonly IUGService UGService = null;

        public WFService(IUGService UGService)
        {
            this.UGService = UGService;
        }

        async Task<bool> IWFService.CompleteTask(int TaskID)
        {
            // Returns true for every TaskID.
            return await Task.FromResult<bool>(true);
        }

        async Task<int> IWFService.StartProcess(int SolutionDefID, string UserName)
        {
            // check if user exists
            var userExists = await UGService.UserExists(UserName);
            // An existing user yields 10, and any other user yields -1.
            if(userExists)
                return 10;

            return -1;
        }
    }
}
