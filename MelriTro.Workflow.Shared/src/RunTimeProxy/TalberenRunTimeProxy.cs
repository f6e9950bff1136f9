using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.CSharp;

namespace MelriTro.WF.RunTimeProxy
{
    /// <summary>
    /// Creates the objects a composer fills, by type name.
    /// </summary>
    public interface IInstanceFactory
    {
        object CreateInstance(string theTypeName);
    }

    /// <summary>
    /// Changes the proxy code generated from a WSDL before it is compiled.
    /// </summary>
    public interface IProxyModifier
    {
        void Modify(CodeNamespace theProxyNamespace);
    }

    /// <summary>
    /// For the generated "Run"/"RunWithSAPCreds" services: the response is read by the integration
    /// server (IWSDLService.Execute), not through the proxy, so the generated code is kept as it is.
    /// </summary>
    public class ProxyModifierRunResponseImpl : IProxyModifier
    {
        public void Modify(CodeNamespace theProxyNamespace)
        {
        }
    }

    /// <summary>
    /// Creates instances of the types of a runtime proxy.
    /// </summary>
    public class InstanceFactoryTalberenRunTimeProxyImpl : IInstanceFactory
    {
        private readonly TalberenRunTimeProxy proxy;

        public InstanceFactoryTalberenRunTimeProxyImpl(TalberenRunTimeProxy theProxy)
        {
            proxy = theProxy;
        }

        public object CreateInstance(string theTypeName)
        {
            return proxy.CreateInstance(theTypeName);
        }
    }

    /// <summary>
    /// A SOAP client proxy generated at run time from a WSDL file and compiled into
    /// AssemblyTemporaryPath/CacheAssemblyName.dll; a proxy already compiled there is reused.
    /// Holds the arguments composed for MethodName by parameter name.
    /// </summary>
    public class TalberenRunTimeProxy
    {
        private Assembly assembly;
        private object instance;
        private MethodInfo methodInfo;
        private readonly Hashtable parameters = new Hashtable();

        public string CacheAssemblyName { get; set; }
        public IProxyModifier ProxyModifier { get; set; }
        public string AssemblyTemporaryPath { get; set; }
        /// <summary>
        /// Path or URL of the WSDL.
        /// </summary>
        public string Wsdl { get; set; }
        public string MethodName { get; set; }
        /// <summary>
        /// Request timeout in milliseconds.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// The client object of the proxy: the one whose type has MethodName.
        /// </summary>
        public object Instance
        {
            get { Load(); return instance; }
        }

        /// <summary>
        /// MethodName on the client, or null when the proxy has no such method.
        /// </summary>
        public MethodInfo ConfiguredMethodInfo
        {
            get { Load(); return methodInfo; }
        }

        /// <summary>
        /// Names of the out parameters of MethodName.
        /// </summary>
        public ArrayList OutParameters
        {
            get
            {
                ArrayList names = new ArrayList();
                if (ConfiguredMethodInfo != null)
                {
                    foreach (ParameterInfo parameter in methodInfo.GetParameters().Where(p => p.IsOut))
                    {
                        names.Add(parameter.Name);
                    }
                }
                return names;
            }
        }

        public void AddParameter(string theName, object theValue)
        {
            parameters[theName] = theValue;
        }

        /// <summary>
        /// The value added for the parameter, or null.
        /// </summary>
        public object GetParameter(string theName)
        {
            return parameters[theName];
        }

        /// <summary>
        /// A new object of the proxy type with this name or full name, or null when the proxy has
        /// none.
        /// </summary>
        public object CreateInstance(string theTypeName)
        {
            Load();
            Type type = assembly.GetTypes().FirstOrDefault(t => t.Name == theTypeName || t.FullName == theTypeName);
            return type == null ? null : Activator.CreateInstance(type);
        }

        private void Load()
        {
            if (assembly != null)
            {
                return;
            }
            string assemblyPath = Path.Combine(AssemblyTemporaryPath, CacheAssemblyName + ".dll");
            if (File.Exists(assemblyPath))
            {
                assembly = Assembly.LoadFrom(assemblyPath);
            }
            else
            {
                ServiceDescription description;
                using (XmlReader reader = XmlReader.Create(Wsdl))
                {
                    description = ServiceDescription.Read(reader);
                }
                ServiceDescriptionImporter importer = new ServiceDescriptionImporter();
                importer.ProtocolName = "Soap";
                importer.Style = ServiceDescriptionImportStyle.Client;
                importer.CodeGenerationOptions = System.Xml.Serialization.CodeGenerationOptions.None;
                importer.AddServiceDescription(description, null, null);

                CodeNamespace proxyNamespace = new CodeNamespace();
                CodeCompileUnit unit = new CodeCompileUnit();
                unit.Namespaces.Add(proxyNamespace);
                ServiceDescriptionImportWarnings warnings = importer.Import(proxyNamespace, unit);
                if ((warnings & ServiceDescriptionImportWarnings.NoCodeGenerated) != 0)
                {
                    throw new InvalidOperationException("No proxy code generated from " + Wsdl);
                }
                if (ProxyModifier != null)
                {
                    ProxyModifier.Modify(proxyNamespace);
                }

                Directory.CreateDirectory(AssemblyTemporaryPath);
                CompilerParameters options = new CompilerParameters(new[] { "System.dll", "System.Xml.dll", "System.Web.Services.dll" }, assemblyPath);
                CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromDom(options, unit);
                if (results.Errors.HasErrors)
                {
                    throw new InvalidOperationException("Proxy compilation failed: " + results.Errors[0].ErrorText);
                }
                assembly = results.CompiledAssembly;
            }

            foreach (Type type in assembly.GetTypes())
            {
                if (typeof(SoapHttpClientProtocol).IsAssignableFrom(type) && type.GetMethod(MethodName) != null)
                {
                    instance = Activator.CreateInstance(type);
                    ((SoapHttpClientProtocol)instance).Timeout = Timeout;
                    methodInfo = type.GetMethod(MethodName);
                    break;
                }
            }
        }
    }
}
