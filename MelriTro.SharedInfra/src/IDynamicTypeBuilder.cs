/*
 * Contract for creating a runtime Type named by a view from property-name-to-type pairs, with
 * optional attribute info and assembly reinitialisation.
 */
using System;
using System.Collections.Generic;
using MelriTro.SharedInfra;

namespace MelriTro.SharedInfra
{
    public interface IDynamicTypeBuilder
    {
        Type BuildType(string viewname, Dictionary<string, Type> properties, List<Dictionary<string, PropertyCustomAttributeBuilderInfo>> customAttributeBuilders = null, bool reinitializeAssembly = false);
    }
}
