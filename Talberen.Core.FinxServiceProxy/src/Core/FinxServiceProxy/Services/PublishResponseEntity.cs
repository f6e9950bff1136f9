/*
 * Holds the service id and publish URL read from a publish response.
 */
using System;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class PublishResponseEntity
    {
        public Guid ServiceId { get; set; }
        public string PublishUrl { get; set; }
    }
}
