/*
 * Posts a workflow form to a SAP or third-party web service. A runtime proxy loads the service's
 * WSDL to find the operation's parameters. Each parameter, and each public field of the proxy
 * instance, is built from the form XML through the input mappings. The named parameters are then
 * sent through IWSDLService.Execute. On success the response is written back into the form by
 * XDocToXmlComposer, and the new form XML and changed XPaths are returned; on failure the service
 * status and errors are passed on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.EmailService;
using MelriTro.WF.RunTimeProxy;
using MelriTro.Workflow.Shared.Interfaces;
using MelriTro.Workflow.Shared.Models;
using MelriTro.Workflow.Shared.Models.Forms;
using MelriTro.SVRemotable;
using System.Xml.Linq;
using MelriTro.SharedInfra.IServices.IS;

namespace MelriTro.Workflow.Shared.SapPosting
{
	public class WFDataPostingManager : IWFDataPostingManager
	{
		/// <summary>
		/// Output mappings whose WebServiceField equals this, ignoring case, have their form fields
		/// collected.
		/// </summary>
		private const string _logField = "logfield";
		private readonly IWSDLService _wsdlService;

		public WFDataPostingManager(IWSDLService wSDLService
			)
		{
			_wsdlService = wSDLService;
		}

		/// <summary>
		/// Returns a response with an empty model and default status when webServiceData is null.
		/// loggedInUser must have a value, since reading Value on an empty Guid? throws.
		/// </summary>
		public async Task<ServiceResponse<DataPostingResultModel>> PostToSap(WFProcDefModel procDef,
			TalberenWebServiceData webServiceData, string wsdlDirectory, string formXml,
			Guid? loggedInUser)
		{
			List<string> lstChangedNodes = new List<string>();
			List<string> lstChangedLoops = new List<string>();
			ServiceResponse<DataPostingResultModel> postingResult = new ServiceResponse<DataPostingResultModel>();
			postingResult.Result = new DataPostingResultModel();

			string operationName = string.Empty;


			if (webServiceData != null)
			{
				// Third-party services use their configured operation; others use Run, or
				// RunWithSAPCreds when SAP credentials are enabled.
				if (webServiceData.IsThirdPartyWSDL == true)
				{
					operationName = webServiceData.OperationName;
				}
				else
				{
					if (webServiceData.UseSAPCredentials == true)
					{
						operationName = "RunWithSAPCreds";
					}
					else
					{
						operationName = "Run";
					}
				}

				// Dots are stripped from the script name, e.g. a.b.c becomes abc.
				string cacheAssemblyName = webServiceData.ScriptName.Replace(".", string.Empty);
				string procDefTimeStamp = string.Empty;

				XmlDocument formXmlDocument = new XmlDocument();
				formXmlDocument.LoadXml(formXml);
				XmlNamespaceManager nm = SVCoreUtility.LoadXmlNamespace(formXmlDocument);
				TalberenRunTimeProxy wsp = new TalberenRunTimeProxy();
				wsp.CacheAssemblyName = cacheAssemblyName;
				wsp.ProxyModifier = new ProxyModifierRunResponseImpl();
				wsp.AssemblyTemporaryPath = wsdlDirectory;

				var currentWsdl = webServiceData.Wsdl;
				// The location resolved by SVCoreUtility replaces the stored Wsdl before the proxy
				// uses it.
				currentWsdl = await SVCoreUtility.GetWSDLLocation(_wsdlService, webServiceData, procDef.ID.ToString(), wsdlDirectory);
				wsp.Wsdl = currentWsdl;
				wsp.MethodName = operationName;
				wsp.Timeout = 10000;

				// instance of WebServiceProxy
				MethodInfo objMethodInfo = wsp.ConfiguredMethodInfo;

				// The proxy must expose the method named above; otherwise the message key is
				// thrown as the exception text.
				if (objMethodInfo == null)
				{
					throw new Exception("WebService.MethodNotSupported");
				}

				// log mapped form fields
				List<string> logMappedFormFields = new List<string>();
				foreach (TalberenMappingData item in webServiceData.OutputMappingItems)
				{
					// check for 'logfield'
					if (String.Compare(_logField, item.WebServiceField, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						logMappedFormFields.Add(item.FormField);
					}
				}

				// main code :: mapping parameters with the form

				ParameterInfo[] arrParameters = objMethodInfo.GetParameters();
				foreach (ParameterInfo objTempParam in arrParameters)
				{
					FileContent theAttachments = null;
					Type objParameterType = objTempParam.ParameterType;

					// To identify the Out Parameters
					if (objTempParam.IsOut)
					{
						// Out parameters take no form input and are added with null.
						wsp.AddParameter(objTempParam.Name, null);
					}
					else
					{
						// By-ref types are unwrapped and arrays reduced to their element type, so
						// the basic-type check and CreateInstance work on the element's type name.
						if (objParameterType.IsByRef)
						{
							objParameterType = objParameterType.GetElementType();
						}
						string strType = objParameterType.Name;
						bool blnIsEnum = objParameterType.IsEnum;
						bool blnIsArray = objParameterType.IsArray;
						if (blnIsArray)
						{
							strType = objParameterType.GetElementType().Name;
						}

						// To identify whether parameter is complex
						if ((!SVCoreUtility.IsBasicType(strType)) && (!blnIsEnum))
						{
							// Complex parameters are created by type name through the proxy and
							// filled from the form XML through the input mappings.
							object theWebServiceArgument = wsp.CreateInstance(strType);


							ArrayList theFields = new ArrayList();
							// for any out parameters
							ArrayList objTest = wsp.OutParameters;
							bool hasValidateParam = webServiceData.Validate;
							bool hasSAPCredentials = webServiceData.UseSAPCredentials;

							List<string> listFieldsToDecrypt = new List<string>();

							XmlToObjectComposer theComposer;
							if (listFieldsToDecrypt.Count > 0)
							{
								theComposer = new XmlToObjectComposer(formXmlDocument, theWebServiceArgument, webServiceData.InputMappingItems, theFields, theAttachments, new InstanceFactoryTalberenRunTimeProxyImpl(wsp), listFieldsToDecrypt);
							}
							else
							{
								theComposer = new XmlToObjectComposer(formXmlDocument, theWebServiceArgument, webServiceData.InputMappingItems, theFields, theAttachments, new InstanceFactoryTalberenRunTimeProxyImpl(wsp));
							}


							// Non-array parameters are filled in place; arrays come back as a new
							// array object from ComposeArrayParameters.
							if (!blnIsArray)
							{
								theComposer.Compose(strType);
								wsp.AddParameter(objTempParam.Name, theWebServiceArgument);
							}
							else
							{
								object arrComposedArray = theComposer.ComposeArrayParameters(strType);
								wsp.AddParameter(objTempParam.Name, arrComposedArray);
							}

							//Dont validate for NW and NW ARCHIVE project for Blank SAPCreds Parameter
							if (!webServiceData.IsThirdPartyWSDL && strType.Equals("SAPCreds"))
							{
								// For non-third-party services a SAPCreds argument needs non-null,
								// non-empty SAPUser and SAPPassword, or a plain Exception stops
								// the posting.
								ReflectionWrapper rw = new ReflectionWrapper(theWebServiceArgument);
								if (rw.GetObjectValue("SAPPassword") == null || rw.GetObjectValue("SAPUser") == null)
								{
									throw new Exception();
								}
								else
								{
									if (rw.GetObjectValue("SAPPassword") != null && rw.GetObjectValue("SAPUser") != null)
									{
										if (((string)rw.GetObjectValue("SAPPassword")).Length < 1 || ((string)rw.GetObjectValue("SAPUser")).Length < 1)
										{
											throw new Exception();
										}
									}

								}
							}
							else if (!webServiceData.IsThirdPartyWSDL && strType.Equals("WindowsCreds"))
							{
								//do nothinig here
							}


						}
						else
						{
							// To handle basic types
							string strWebserviceField = objTempParam.Name;

							List<string> listFieldsToDecrypt = new List<string>();

							BasicInputTypesComposer objBasicComposer;

							if (listFieldsToDecrypt.Count > 0)
							{
								objBasicComposer = new BasicInputTypesComposer(objTempParam, formXmlDocument, theAttachments, webServiceData.InputMappingItems, blnIsEnum, nm, listFieldsToDecrypt);
							}
							else
							{
								objBasicComposer = new BasicInputTypesComposer(objTempParam, formXmlDocument, theAttachments, webServiceData.InputMappingItems, blnIsEnum, nm);
							}

							// Basic and enum parameters are read from the form by parameter name,
							// as a scalar or an array.
							object objUserInput = objBasicComposer.GetUserInput(strWebserviceField, objParameterType, blnIsArray);
							wsp.AddParameter(objTempParam.Name, objUserInput);
						}

						theAttachments = null;

					}
				}// ParameterInfo[] arrParameters = objMethodInfo.GetParameters() ends



				//header stuff

				FieldInfo[] arrInst = wsp.Instance.GetType().GetFields();
				// Instance which represents RFC_PING, RFC_PQ_MODEL, etc

				foreach (FieldInfo objTempInfo in arrInst)
				{
					// Each public field of the proxy instance is replaced with a new object of its
					// type, filled from the same input mappings.
					string strTypeName = objTempInfo.FieldType.Name;
					// To get the type of the object from WebServiceProxy
					object objHeader = wsp.CreateInstance(strTypeName);

					ArrayList theFields = new ArrayList();
					XmlToObjectComposer theHeaderComposer = new XmlToObjectComposer(formXmlDocument, objHeader, webServiceData.InputMappingItems, theFields, null, new InstanceFactoryTalberenRunTimeProxyImpl(wsp));

					theHeaderComposer.Compose(strTypeName);
					objTempInfo.SetValue(wsp.Instance, objHeader);
				}


				// Only these named parameters reach the service; Convert.ToBoolean yields false
				// when GetParameter returns null for Validate.
				ExecutionEntity executionEntity = new ExecutionEntity()
				{
					RunParameter = wsp.GetParameter("RunParameter"),
					LanguageData = wsp.GetParameter("LanguageData"),
					QueryParameter = wsp.GetParameter("QueryParameter"),
					SAPCreds = wsp.GetParameter("SAPCreds"),
					Validate = Convert.ToBoolean(wsp.GetParameter("Validate")),
					ServiceName = webServiceData.Name,
					UserId = loggedInUser.Value
				};

				// The call goes through IWSDLService, not through the proxy.
				ServiceResponse<System.Xml.Linq.XDocument> sapResponse = await _wsdlService.Execute(executionEntity, PayloadType.FlowT);
				if (sapResponse.ResponseStatus == ResponseStatus.Success)
				{
					List<string> listFieldsToEncrypt = null;
					// The response is written into formXmlDocument, the same document built from
					// formXml.
					XDocToXmlComposer theOutputComposer = new XDocToXmlComposer(sapResponse.Result, formXmlDocument, webServiceData.OutputMappingItems, listFieldsToEncrypt);

					theOutputComposer.Compose();

					lstChangedNodes.Clear();
					lstChangedLoops.Clear();
					lstChangedNodes.AddRange(theOutputComposer.ChangedNodes);
					lstChangedLoops.AddRange(theOutputComposer.ChangedLoopNodes);

					postingResult.Result.FormXml = SVCoreUtility.GetString(theOutputComposer.Document, false);
					// UpdatedXPaths is the lstChangedNodes list itself, so loop XPaths are
					// appended after the single-field ones.
					postingResult.Result.UpdatedXPaths = lstChangedNodes;
					postingResult.Result.UpdatedXPaths.AddRange(lstChangedLoops);
					postingResult.ResponseStatus = ResponseStatus.Success;
				}
				else
				{
					// The form is left unchanged and only the service status and errors are
					// returned.
					postingResult.ResponseStatus = sapResponse.ResponseStatus;
					postingResult.Errors = sapResponse.Errors;
				}
			} //if Webservice is not null
			return postingResult;
		}
	}
}
