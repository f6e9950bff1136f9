using System;
using System.Xml.Linq;
using Talberen.Core.ServerInfrastructure.Entities;

namespace Talberen.Core.ServerInfrastructure.Interfaces
{
    /// <summary>
    /// Disposable, so callers should dispose the processor when a run ends.
    /// </summary>
    public interface IServerProcessor: IDisposable
    {
        /// <summary>
        /// Occurs whenever progress is made in the autorun.
        /// </summary>
        event EventHandler<XDocument> AutoPostProgress;

        /// <summary>
        /// Gets the directory of the script assemblies.
        /// </summary>
        string AssemblyPath { get; set; }

        /// <summary>
        /// Executes Autorun.
        /// </summary>
        /// <param name="autopostData">The input object for autorun.</param>
        AutoRunResult Autorun(AutoRunData autopostData);

        /// <summary>
        /// Runs the forms server.
        /// </summary>
        /// <param name="formsRunningdata">The input object for forms server.</param>
        FormsExecutionResult Execute(FormsData formsRunningdata);

        /// <summary>
        /// Provides compiled xml forms to desktop client.
        /// </summary>
        /// <param name="formsPublishData"></param>
        /// <returns>Forms Results.</returns>
        FormsResult Publish(PublishData formsPublishData);

        /// <summary>
        /// Queries the list values.
        /// </summary>
        /// <param name="queryParams">The queryparams.</param>
        XDocument QueryListofValues(QueryLOVParams queryParams);

        /// <summary>
        /// Asks a running Autorun to stop.
        /// </summary>
        void StopAutoRun();

        /// <summary>
        /// The caller chooses the result type T.
        /// </summary>
        T GetRFQBlob<T>(XDocument scriptProps, byte[] scriptBlob, string jsonString);
    }
}
