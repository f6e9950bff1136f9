/*
 * Runs an autorun job through a processor chosen at run time by ProductType. The first script and
 * first data source of the input are copied into a fresh AutoRunData, which is passed to the
 * processor's Autorun method. The run's RoiLog and the first output data source stream become the
 * result. Any failure surfaces to the caller as a FinxException rather than as a returned object.
 */
using System;
using System.Collections.Generic;
using Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.ServerInfrastructure.Interfaces;
using Talberen.IntSvr.Business.Helpers;
using Talberen.Server.Description;
using Talberen.IntSvr.Business.ProcessorActions.Interfaces;
using System.Xml.Linq;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra;
using Talberen.Core.ServerInfrastructure;
using System.Xml.Serialization;

namespace Talberen.IntSvr.Business.ProcessorActions.Actions
{
    /// <summary>
    /// Input for AutorunAction; DataSource and ScriptInfos must each hold at least one element, and
    /// only index 0 of each is read.
    /// </summary>
    public class AutorunActionData : IInputData
    {
        public DataSource[] DataSource { get; set; }
        public String ProductType { get; set; }
        public ScriptInfo[] ScriptInfos { get; set; }
        public string ExecutionInfoXML { get; set; }
        public XDocument ServerParams { get; set; }
    }

    /// <summary>
    /// Result receives the processor's RoiLog lines, and Blob receives the bytes of the first data
    /// source the run returns.
    /// </summary>
    public class AutorunActionOutputData : IOutputData
    {
        public List<string> Result { get; set; }
        public byte[] Blob { get; set; }
    }
    
    public class AutorunAction : IAction
    {
        public IOutputData Action(IInputData actionData)
        {
            AutorunActionOutputData autorunActionOutputData = new AutorunActionOutputData();
            try
            {

                // The "as" cast gives null for any other input type; the next dereference then
                // throws and is reported as "Error_While_Execution".
                AutorunActionData actionInputData = actionData as AutorunActionData;
                AutoRunData autoRunData = new AutoRunData();
                autoRunData.ScriptInfo = new ScriptInfo[1];
                // An empty ScriptInfos array throws here, and that error is also rethrown with the
                // general code.
                autoRunData.ScriptInfo[0] = new ScriptInfo { ScriptBlob = actionInputData.ScriptInfos[0].ScriptBlob, ScriptProps = actionInputData.ScriptInfos[0].ScriptProps  };

                autoRunData.DataSource = new DataSource[1];
                autoRunData.DataSource[0] = new DataSource { DatasourceStream = actionInputData.DataSource[0].DatasourceStream, DataProps = actionInputData.DataSource[0].DataProps };

                autoRunData.ExecutionInfoXML = actionInputData.ExecutionInfoXML;
                autoRunData.ServerParams = actionInputData.ServerParams;
                autoRunData.InputFiles = null;
                autoRunData.FinxHeaders = null;

                // The concrete processor depends on the ProductType string, so the same action
                // serves every product the helper can resolve.
                IServerProcessor processor = ProcessorHelper.GetProcessor<IServerProcessor>(actionInputData.ProductType);
                AutoRunResult autoRunResult = processor.Autorun(autoRunData);

                autorunActionOutputData.Result = autoRunResult.RoiLog;
                autorunActionOutputData.Blob = autoRunResult.DataSource[0].DatasourceStream;              
                autorunActionOutputData.Success = true;
            }
            catch (ServerProcessorException ex)
            {
                // This handler sits before the general one so that processor failures get their
                // own code; only the message is carried into the new exception.
                autorunActionOutputData.Success = false;
                throw new FinxException("Server_Processor_Error", ex.Message);
            }
            catch (Exception ex)
            {
                autorunActionOutputData.Success = false;
                throw new FinxException("Error_While_Execution", ex.Message);
            }
            return autorunActionOutputData;
        }
    }
}
