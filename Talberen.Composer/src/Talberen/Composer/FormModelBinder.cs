/*
 * Each $type name is first resolved by the base binder, then checked recursively: arrays by
 * element type, generics by every type argument, simple values directly, and anything else by
 * whether its assembly is on the allowed list. A rejected type throws JsonSerializationException,
 * so deserialization stops instead of creating it.
 */
namespace Talberen.Composer
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Newtonsoft.Json;

    /// <summary>
    /// Lets form model JSON name in its $type properties only the types of the form model's own
    /// assemblies (this one and those the caller adds), the generic collections of them and simple values.
    /// </summary>
    public sealed class FormModelBinder : Newtonsoft.Json.Serialization.DefaultSerializationBinder
    {
        private readonly Assembly[] modelAssemblies;

        public FormModelBinder(params Assembly[] otherModelAssemblies)
        {
            // The form model's own assembly is always added after the caller's, so with no
            // arguments it is the only allowed assembly.
            modelAssemblies = otherModelAssemblies.Concat(new[] { typeof(FormModel).Assembly }).ToArray();
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = base.BindToType(assemblyName, typeName);
            if (!IsAllowed(type))
            {
                throw new JsonSerializationException("Type is not allowed: " + typeName);
            }
            return type;
        }

        private bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                // For example, List<string> passes, while Dictionary<string, T> fails when T's
                // assembly is not on the list.
                if (type.GetGenericArguments().Any(t => !IsAllowed(t)))
                {
                    return false;
                }
                // A generic type whose definition is outside these namespaces falls through to the
                // assembly check, so generic model types from allowed assemblies still pass.
                Type definition = type.GetGenericTypeDefinition();
                if (definition.Namespace == "System.Collections.Generic" || definition == typeof(Nullable<>))
                {
                    return true;
                }
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(Guid))
            {
                return true;
            }
            return modelAssemblies.Contains(type.Assembly);
        }
    }
}
