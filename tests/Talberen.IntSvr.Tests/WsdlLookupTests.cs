/*
 * Checks that WsdlService answers NotFound with the single error SERVICE_NOT_FOUND when its
 * service repository holds nothing, for a lookup by name and for a lookup by id.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using MelriTro.DAL.Entities.IS;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using Microsoft.Extensions.Logging.Abstractions;
using Talberen.IntSvr.Server.Services;
using Xunit;

/// <summary>The integration server's WSDL lookups of a service that the teamspace doesn't hold.</summary>
public class WsdlLookupTests
{
    /// <summary>A service store that holds no service: every lookup answers null.</summary>
    private class NoServices : RealProxy
    {
        public NoServices() : base(typeof(IServiceDataRepository)) { }
        /// <summary>
        /// Every call, whatever its method, returns a completed Task&lt;IS_ServiceData&gt; that
        /// holds null.
        /// </summary>
        public override IMessage Invoke(IMessage msg) =>
            new ReturnMessage(Task.FromResult<IS_ServiceData>(null), null, 0, ((IMethodCallMessage)msg).LogicalCallContext, (IMethodCallMessage)msg);
    }

    /// <summary>
    /// Only the logger, a context with fresh tenant and teamspace ids, and the empty repository are
    /// supplied; every other dependency is null.
    /// </summary>
    private static WsdlService Service() => new WsdlService(NullLoggerFactory.Instance, new FinxContext { TenantId = Guid.NewGuid(), TeamspaceId = Guid.NewGuid() },
        null, null, null, null, null, null, (IServiceDataRepository)new NoServices().GetTransparentProxy(), null, null);

    [Fact]
    public void Wsdl_of_an_unknown_service_name_is_not_found()
    {
        // The name overload takes two further GUIDs; Result blocks until the task ends.
        var response = Service().GetWsdl("Nothing", Guid.NewGuid(), Guid.NewGuid()).Result;
        Assert.Equal(ResponseStatus.NotFound, response.ResponseStatus);
        Assert.Equal("SERVICE_NOT_FOUND", Assert.Single(response.Errors).ErrorCode);
    }

    [Fact]
    public void Wsdl_of_an_unknown_service_id_is_not_found()
    {
        var response = Service().GetWsdl(Guid.NewGuid()).Result;
        Assert.Equal(ResponseStatus.NotFound, response.ResponseStatus);
        Assert.Equal("SERVICE_NOT_FOUND", Assert.Single(response.Errors).ErrorCode);
    }
}
