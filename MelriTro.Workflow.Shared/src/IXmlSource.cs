/*
 * Declares a single method that builds an XML string for a process.
 */
using System;

namespace MelriTro.Workflow.Shared
{
    public interface IXmlSource
    {
        string GetXml(WFContext theContext, SVDateTime svDT, Guid theProcessId, WFProcessModel theProcess);
    }
}
