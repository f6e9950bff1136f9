/*
 * Defines enums for request content types, HTTP methods and request option keys.
 */
namespace Talberen.Core.FinxServiceProxy.Services
{
    using System;
    public enum Contenttype { None, String };
    public enum RequestType { HEAD, GET, POST };
    public enum OptionKeys { Headers, Content, Url, Credentials, Contenttype };
}
