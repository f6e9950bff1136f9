using MelriTro.DAL;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.SVRemotable;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace MelriTro.Workflow
{
	/// <summary>
	/// Logic : Provides methods to create and maintain the WFEvaluator objects.
	/// </summary>
	public class WFEvaluatorFactory : IEvaluatorFactory
	{
		#region Private variables, Constructor

		private readonly ISVNameGenService SVNameGenService = null;
		private readonly ILogger<WFEvaluatorFactory> logger = null;
		private readonly ILoggerFactory loggerFactory = null;


		/// <summary>
		///  Constructor
		/// </summary>
		public WFEvaluatorFactory(ISVNameGenService SVNameGenService, ILoggerFactory loggerFactory)
		{
			this.loggerFactory = loggerFactory;
			this.SVNameGenService = SVNameGenService;
			// The factory's own logger is built from the injected factory, which is also passed to
			// every evaluator created here.
			this.logger = new Logger<WFEvaluatorFactory>(loggerFactory);
		}
		#endregion



		#region WFprocDefModel

		/// <summary>
		/// To get the object of WFEvaluator class.
		/// </summary>
		/// <param name="processEntity">process model DAL entity</param>
		/// <param name="iWFVariables">interface which contains the set of variables which can be used in workflow process</param>
		/// <param name="procDefModel">process definition model</param>
		/// <param name="wfContext">context of workflow</param>
		/// <param name="svDT">datetime object</param>
		/// <returns>object of WFEvaluator class.</returns>
		public WFEvaluator GetEvaluator(WF_Process processEntity,IWFVariables iWFVariables, WFProcDefModel procDefModel, WFContext wfContext, SVDateTime svDT)
		{
			logger.LogDebug("Entering");
			// Each call returns a new evaluator; none are cached or shared. The factory's name
			// service and logger factory are handed over, while svDT is not.
			WFEvaluator objWFEvaluator = new WFEvaluator(processEntity,iWFVariables, procDefModel, wfContext, SVNameGenService, loggerFactory);
			logger.LogDebug("Exiting");
			return objWFEvaluator;
		}

		/// <summary>
		/// To get the object of WFEvaluator class.
		/// </summary>
		/// <param name="svDT">datetime object</param>
		/// <returns>object of WFEvaluator class.</returns>
		public WFEvaluator GetEvaluator(SVDateTime svDT)
		{
			logger.LogDebug("Entering");
			// This overload takes no process, variables or context, so the evaluator is built with
			// only the date value and logging.
			WFEvaluator objWFEvaluator = new WFEvaluator(svDT, loggerFactory);
			logger.LogDebug("Exiting");
			return objWFEvaluator;
		}
		#endregion
	}
}
