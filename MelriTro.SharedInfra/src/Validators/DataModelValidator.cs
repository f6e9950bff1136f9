/*
 * Checks the first action argument of a Web API action against length, required and regex rules
 * held in the data layer. Rules for all APIs are fetched into a static list through
 * AuthorizationRepository.GetDataModelValidator, and every instance shares that list. Each
 * constructor picks the entry whose ApiName matches its apiName, deserializes that entry's Value
 * JSON into ModelDetails, and keeps the model whose modelName matches. OnActionExecuting reads
 * each listed property by reflection; if any rule fails, it replaces the response with a 400 whose
 * message is the JSON array of ErrorModelWithData. With no matching entry or model, properties is
 * null and every request passes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using MelriTro.DAL;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.Validators
{
    public class DataModelValidator : ActionFilterAttribute
    {
        /// <summary>
        /// This list is shared by every filter instance; it stays empty until a constructor fills
        /// it, and later constructors fetch again while it is still empty.
        /// </summary>
        public static List<DataModelValidation> datamodelvalidator = new List<DataModelValidation>();
        private List<ModelDetails> ListOfControllerDetails;
        public IAuthorizationRepository iAuthorizationRepository = null;
        private string apiName;
        private string modelName;
        private DataModelValidation datamodelvalidatorForController;
        private ModelDetails properties = new ModelDetails();
        public DataModelValidator(string apiName, string modelName)
        {
            this.apiName = apiName.ToLower();
            this.modelName = modelName.ToLower();
            // The unlocked count check avoids taking the lock once rules are loaded; the check
            // inside the lock stops a thread that waited on the lock from fetching a second time.
            if (datamodelvalidator.Count() == 0)
            {
                lock (datamodelvalidator)
                {
                    if (datamodelvalidator == null || datamodelvalidator.Count() == 0)
                    {
                        iAuthorizationRepository = new AuthorizationRepository();
                        datamodelvalidator = iAuthorizationRepository.GetDataModelValidator();
                    }
                }
            }
            // Both sides are lowercased, so an apiName of "Library" matches a stored ApiName of
            // "LIBRARY"; when nothing matches, this is null.
            datamodelvalidatorForController = datamodelvalidator.Where(x => x.ApiName.ToLower() == this.apiName).FirstOrDefault();
            // Value holds a JSON array in the ModelDetails shape; a null entry leaves both this
            // list and properties null.
            ListOfControllerDetails = datamodelvalidatorForController == null ? null : JsonConvert.DeserializeObject<List<ModelDetails>>(datamodelvalidatorForController.Value);
            properties = ListOfControllerDetails == null ? null : ListOfControllerDetails.Where(x => x.modelName.ToLower() == this.modelName).FirstOrDefault();
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var errors = new List<ErrorModelWithData>();
            ErrorModelWithData errorModels;
            // Only the first action argument value is checked; any other parameters are ignored.
            var patientName = actionContext.ActionArguments.Values.FirstOrDefault();
            if (properties != null)
            {
                foreach (var propery in properties.propertyDetails)
                {
                    bool isMin = false, isMax = false, isMinError = false, isMaxError = false;
                    // GetProperty uses the exact, case-sensitive name. A null argument or a name
                    // not on the type gives null, which skips the length and regex checks and
                    // raises Field_Required when required is set.
                    var propInfo = patientName == null ? null : patientName.GetType().GetProperty(propery.propertyName);
                    var pro = propInfo == null ? null : propInfo.GetValue(patientName, null);
                    if (pro != null)
                    {
                        if (propery.minLength != null)
                        {
                            isMin = true;
                            // Length is measured on the ToString() text, so non-string values
                            // count their text form: the int 12345 has length 5.
                            if (pro.ToString().Length < propery.minLength)
                            {
                                isMinError = true;
                                errorModels = new ErrorModelWithData()
                                {
                                    ErrorCode = "Valid_Minimum_Length",
                                    Message = "Valid Minimum Length",
                                    PropertyName = propery.propertyName,
                                    ErrorData = new string[] {
                               propery.minLength.ToString()
                            }
                                };
                                errors.Add(errorModels);
                            }

                        }
                        if (propery.maxLength != null)
                        {
                            isMax = true;
                            if (pro.ToString().Length > propery.maxLength)
                            {
                                isMaxError = true;
                                errorModels = new ErrorModelWithData()
                                {
                                    ErrorCode = "Valid_Maximum_Length",
                                    Message = "Valid Maximum Length",
                                    PropertyName = propery.propertyName,
                                    ErrorData = new string[] {
                            propery.maxLength.ToString()
                         }
                                };
                                errors.Add(errorModels);
                            }
                        }
                        // Example: with minLength 3, maxLength 10 and value "ab",
                        // Valid_Minimum_Length is added first, then this branch leaves a single
                        // Valid_Minimum_And_Maximum_Length error with ErrorData ["3","10"].
                        if ((isMin && isMax) && (isMinError || isMaxError))
                        {
                            errorModels = new ErrorModelWithData()
                            {
                                ErrorCode = "Valid_Minimum_And_Maximum_Length",
                                Message = "Valid Minimum And Maximum Length",
                                PropertyName = propery.propertyName,
                                ErrorData = new string[] {
                               propery.minLength.ToString(),
                               propery.maxLength.ToString()}
                            };
                            errors.Clear();
                            errors.Add(errorModels);
                        }

                    }
                        // Required is checked apart from the length checks, so a missing value
                        // gives only Field_Required.
                        if (propery.required == true)
                        {
                            if (pro == null)
                            {
                                errorModels = new ErrorModelWithData()
                                {
                                    ErrorCode = "Field_Required",
                                    Message = "Field Required",
                                    PropertyName = propery.propertyName,
                                    ErrorData = null
                                };
                                errors.Add(errorModels);
                            }

                        }
                    if (pro != null)
                    {
                        if (!string.IsNullOrEmpty(propery.regex))
                        {

                            // Regex.Match succeeds on a match anywhere in the text unless the
                            // pattern is anchored, so "[0-9]" accepts "ab1".
                            if (!Regex.Match(pro.ToString(), propery.regex).Success)
                            {
                                errorModels = new ErrorModelWithData()
                                {
                                    ErrorCode = "Invalid_Character",
                                    Message = "Invalid Character",
                                    PropertyName = propery.propertyName,
                                    ErrorData = null
                                };
                                errors.Add(errorModels);
                            }
                        }
                    }
                }
                // Errors for all properties are sent together; setting Response stops the action
                // from running.
                if (errors.Count > 0)
                {
                    var ErrorMessage = JsonConvert.SerializeObject(errors);
                    actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, ErrorMessage);
                }
            }
        }
    }
}
