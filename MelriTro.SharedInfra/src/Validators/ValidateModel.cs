/*
 * Turns an invalid Web API ModelState into a 400 response. Each error of each ModelState entry
 * becomes one ModelValidationError, and the list is sent as JSON such as [{"ModelError":"The Name
 * field is required."}]. When no error entries are found, the message is the fixed text "Your
 * request is invalid".
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace MelriTro.SharedInfra.Validators
{
    public class ValidateModel : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (!actionContext.ModelState.IsValid)
            {
                ModelStateErrorDescription errorDescription = new ModelStateErrorDescription();

                if (actionContext.ModelState.Values != null && actionContext.ModelState.Values.Count > 0)
                {
                    var modelStateValues = actionContext.ModelState.Values.ToList();

                    foreach (var val in modelStateValues)
                    {
                        foreach (var errorMsg in val.Errors)
                        {
                            // An empty ErrorMessage, as with errors that come from an exception
                            // during binding, falls back to the exception's message, or to an
                            // empty string if that is empty too.
                            var modelErrorMessage = new ModelValidationError
                            {
                                ModelError = string.IsNullOrEmpty(errorMsg.ErrorMessage) ? (!string.IsNullOrEmpty(errorMsg.Exception.Message) ? errorMsg.Exception.Message : string.Empty) : errorMsg.ErrorMessage
                            };
                            errorDescription.Errors.Add(modelErrorMessage);
                        }
                    }
                }

                string errorJSON;

                if (errorDescription.Errors.Count > 0)
                {
                    errorJSON = JsonConvert.SerializeObject(errorDescription.Errors);
                }
                else
                {
                    errorJSON = "Your request is invalid";
                }

                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, errorJSON);
            }
        }
        /// <summary>
        /// These private types only shape the JSON output; Json.NET serializes their public fields
        /// under these names.
        /// </summary>
        private class ModelStateErrorDescription
        {
            public List<ModelValidationError> Errors = new List<ModelValidationError>();
        }
        private class ModelValidationError
        {
            public string ModelError = string.Empty;
        }
    }
}
