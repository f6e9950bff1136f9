/*
 * Declares one async query that takes an expression filter over ServerConfiguration entries and
 * returns the matching list wrapped in a ServiceResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;

namespace MelriTro.Workflow.Interfaces
{
    /// <summary>
    /// Reads the server's plug-in configuration entries.
    /// </summary>
    public interface IServerConfiguration
    {
        Task<ServiceResponse<List<ServerConfiguration>>> GetServerConfiguration(Expression<Func<ServerConfiguration, bool>> condition);
    }
}
