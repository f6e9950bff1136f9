/*
 * Repository contract for activation codes, adding a lookup by code within a teamspace that is
 * limited to the given state values, and a lookup by id.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using MelriTro.DAL;

namespace MelriTro.DAL 
{
    public interface IActivationCodeRepository : IRepository<ActivationCode>
    {
        List<ActivationCode> GetActivationByCodeForStates(string activationCode, Guid teamspaceId, Int32[] states);
        ActivationCode GetActivationCodeByID(Guid guid);
    }
}
