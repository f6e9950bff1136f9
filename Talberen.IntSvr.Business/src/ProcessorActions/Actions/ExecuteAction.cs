/*
 * Runs a form request. The input's script, SOAP input message, SOAP output schema, execution info
 * and server params are copied into a FormsData, a processor is resolved from the product type,
 * and its Execute result supplies the SOAP response and the log. Processor failures are rethrown
 * as FinxException with code Server_Processor_Error, and any other failure with
 * Error_While_Execution, each carrying only the message, so an output object reaches the caller
 * only when execution succeeds.
 */
using System;
using Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.ServerInfrastructure.Interfaces;
using Talberen.IntSvr.Business.Helpers;
using Talberen.Server.Description;
using System.Xml.Linq;
using Talberen.IntSvr.Business.ProcessorActions.Interfaces;
using MelriTro.SharedInfra;
using Talberen.Core.ServerInfrastructure;

namespace Talberen.IntSvr.Business.ProcessorActions.Actions
{
    /// <summary>
    /// Carries the script bytes and the script properties separately; they are joined into one
    /// ScriptInfo before execution.
    /// </summary>
    public class ExecuteActionData : IInputData
    {
        public String ProductType { get; set; }
        public XDocument ScriptProps { get; set; }
        public byte[] ScriptBlob { get; set; }
        public string ExecutionInfoXML { get; set; }
        public XDocument SoapInputMessage { get; set; }
        public XDocument SoapOutputSchema { get; set; }
        public XDocument ServerParams { get; set; }
    }

    public class ExecuteActionOutputData : IOutputData
    {
        public XDocument Result { get; set; }
    }
    
    /// <summary>
    /// Runs a form request through the processor and returns the SOAP response and log.
    /// </summary>
    public class ExecuteAction : IAction
    {
        public IOutputData Action(IInputData actionData)
        {
            ExecuteActionOutputData executeActionOutputData = new ExecuteActionOutputData();
            try
            {

                // If the input is not ExecuteActionData, this is null and the error is rethrown as
                // Error_While_Execution.
                ExecuteActionData actionInputData = actionData as ExecuteActionData;
                // Built in one initializer, so a null input from the cast fails here, before any
                // processor is looked up.
                FormsData formsData = new FormsData
                {
                    ExecutionInfoXML = actionInputData.ExecutionInfoXML,
                    Scriptinfo = new ScriptInfo { ScriptBlob = actionInputData.ScriptBlob, ScriptProps = actionInputData.ScriptProps },
                    SoapInputMessage = actionInputData.SoapInputMessage,
                    SoapOutputSchema = actionInputData.SoapOutputSchema,
                    ServerParams = actionInputData.ServerParams
                };

                IServerProcessor processor = ProcessorHelper.GetProcessor<IServerProcessor>(actionInputData.ProductType);
                FormsExecutionResult result = processor.Execute(formsData);

                executeActionOutputData.Result = result.SoapMessage;
                executeActionOutputData.Success = true;
                // Success and RoiLog are not declared on ExecuteActionOutputData; they come from
                // IOutputData.
                executeActionOutputData.RoiLog = result.RoiLog;
            }
            catch (ServerProcessorException ex)
            {
                executeActionOutputData.Success = false;
                // This clause comes before the general Exception clause, which would otherwise
                // also catch processor failures and give them the Error_While_Execution code.
                throw new FinxException("Server_Processor_Error", ex.Message);
            }
            catch (Exception ex)
            {
                executeActionOutputData.Success = false;
                throw new FinxException("Error_While_Execution", ex.Message);
            }
            return executeActionOutputData;
        }
    }
}
