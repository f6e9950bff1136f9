/*
 * Turns exceptions thrown by Web API actions into HTTP responses and logs them through the
 * injected ILogger. Entity Framework update failures become 400 responses with fixed text, chosen
 * by concurrency or by the SQL error number found two levels down. A FinxException becomes a 400
 * whose body is its error list as JSON. Any other exception is logged at its deepest inner
 * exception and answered with a generic 500 error list.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace MelriTro.SharedInfra
{
    public class FinxExceptionFilterAttribute : ExceptionFilterAttribute
    {
        private ILogger Logger { get; set; }

        public FinxExceptionFilterAttribute(ILogger logger)
        {
            Logger = logger;
        }

        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            // Runs the base filter first; each branch below then sets
            // actionExecutedContext.Response itself.
            base.OnException(actionExecutedContext);
            // A null result means the exception is not an EF update failure, so the FinxException
            // and fallback branches are tried instead.
            var databaseException = actionExecutedContext.Exception as DbUpdateException;

            if (databaseException != null)
            {
                // A concurrency failure is a subtype of DbUpdateException, so this check has to
                // come before the SQL-number inspection in the else branch.
                if (databaseException is DbUpdateConcurrencyException)
                {
                    var resp = new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        Content = new StringContent("Unable to update. Entity already updated by someone else.")
                    };
                    // Only the inner exception is logged here, not the DbUpdateException itself.
                    Logger.LogError(databaseException.InnerException.ToString());
                    actionExecutedContext.Response = resp;
                }
                else
                {

                    // The SqlException is looked for exactly two levels down. If the chain is
                    // shorter, or that level is not a SqlException, this branch assigns no
                    // response.
                    if (databaseException.InnerException != null && databaseException.InnerException.InnerException != null)
                    {
                        SqlException innerException = databaseException.InnerException.InnerException as SqlException;
                        if (innerException != null)
                        {
                            // The SQL Server error number picks the body text. Every case answers
                            // 400 and logs the full text of the SqlException.
                            switch (innerException.Number)
                            {
                                case 2627:
                                    var resp25 = new HttpResponseMessage(HttpStatusCode.BadRequest)
                                    {
                                        Content = new StringContent("Unable to update. Entity already exist.")
                                    };
                                    Logger.LogError(databaseException.InnerException.InnerException.ToString());
                                    actionExecutedContext.Response = resp25;
                                    break;
                                case 547:
                                    var resp54 = new HttpResponseMessage(HttpStatusCode.BadRequest)
                                    {
                                        Content = new StringContent("Unable to update. Invalid Data")
                                    };
                                    Logger.LogError(databaseException.InnerException.InnerException.ToString());
                                    actionExecutedContext.Response = resp54;
                                    break;
                                // This case gets the same body text as 547, so clients cannot tell
                                // the two apart from the response.
                                case 2601:
                                    var resp2601 = new HttpResponseMessage(HttpStatusCode.BadRequest)
                                    {
                                        Content = new StringContent("Unable to update. Invalid Data")
                                    };
                                    Logger.LogError(databaseException.InnerException.InnerException.ToString());
                                    actionExecutedContext.Response = resp2601;
                                    break;
                                // Any other SQL error number is still answered with 400, not 500,
                                // and gets a generic invalid-data message.
                                default:
                                    var resp500 = new HttpResponseMessage(HttpStatusCode.BadRequest)
                                    {
                                        Content = new StringContent("Unable to process Request invalid Data ")
                                    };
                                    Logger.LogError(databaseException.InnerException.InnerException.ToString());
                                    actionExecutedContext.Response = resp500;

                                    break;
                            }
                        }
                    }
                }

            }
            else if (actionExecutedContext.Exception is FinxException)
            {
                // The message is logged together with the exception object, so the stack trace
                // reaches the log.
                string returnMessage = actionExecutedContext.Exception.Message;
                Logger.LogError(actionExecutedContext.Exception, returnMessage.ToString());

                var ex = actionExecutedContext.Exception as FinxException;

                // ErrorsWithData wins when it is set; otherwise Errors is serialized, which yields
                // the JSON text null when neither list is set.
                string errorsAsText = ex.ErrorsWithData != null ? JsonConvert.SerializeObject(ex.ErrorsWithData) : JsonConvert.SerializeObject(ex.Errors);
                var resp = new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    Content = new StringContent(errorsAsText)
                };
                actionExecutedContext.Response = resp;
            }
            else 
            {
                // The fallback for every exception that is neither a DbUpdateException nor a
                // FinxException.
                Exception exceptionToLog = actionExecutedContext.Exception;
                //Take log for last 10 innner exceptiion
                int innerExceptionCounter = 0;
                // Walks down the InnerException chain so that the log gets the root cause; for
                // example, a chain of three wrapped exceptions logs the innermost one.
                while (exceptionToLog.InnerException != null)
                {
                    exceptionToLog = exceptionToLog.InnerException;
                    innerExceptionCounter++;

                    // The counter is incremented before this check, so the walk stops after at
                    // most 11 steps on very deep chains.
                    if (innerExceptionCounter > 10)
                        break;
                }

                // Only the deepest exception reached is logged; the outer wrappers and their
                // messages are not.
                Logger.LogError(exceptionToLog.ToString());
                // The client sees only a fixed code and message. The original exception is
                // attached as the inner exception, but only fex.Errors is serialized into the
                // body.
                FinxException fex = new FinxException("INTERNAL_SERVER_ERROR", "An error has occured on the server", actionExecutedContext.Exception);
                string errorsAsText = JsonConvert.SerializeObject(fex.Errors);
                // Only this branch answers with 500; all the others use 400.
                var resp = new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    Content = new StringContent(errorsAsText)
                };
                actionExecutedContext.Response = resp;
            }
        }
    }
}
