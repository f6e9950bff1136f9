/*
 * Implements IUGService with already-completed tasks: CreatePolicy yields the length of the given
 * name, and UserExists reports whether the name contains "user", ignoring case.
 */
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using System;
using System.Threading.Tasks;
using MelriTro.QMS;
namespace MelriTro.UG.Services
{
    public class UGService : IUGService
    {
        async Task<int> IUGService.CreatePolicy(string pName)
        {
			return await Task.FromResult(pName.Length);
		}

		async Task<bool> IUGService.UserExists(string name)
        {
			return await Task.FromResult(name.IndexOf("user", StringComparison.InvariantCultureIgnoreCase) > -1);
		}
    }
}
