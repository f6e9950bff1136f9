/*
 * Decides whether a server may run an action. It resolves an IEnterpriseHelper by ProductType and
 * checks server roles against ServerParams. It also checks the license taken from the
 * ArrayOfLicense child of LicenseServerParam. Both checks run before either result is inspected,
 * at most one error code is reported, and Success is true only when both pass.
 */
using Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.ServerInfrastructure.Interfaces;
using Talberen.IntSvr.Business.Helpers;
using Talberen.Server.Description;
using Talberen.IntSvr.Business.ProcessorActions.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Talberen.IntSvr.Business.ProcessorActions.Actions
{
    public class ValidationActionData : IInputData
    {
        public String ProductType { get; set; }
        public XDocument ServerParams { get; set; }
        public XElement LicenseServerParam { get; set; }
    }

    public class ValidationActionOutputData : IOutputData
    {
        /// <summary>
        /// Error is created here so that Action can add codes without a null check, since the base
        /// class leaves it unset.
        /// </summary>
        public ValidationActionOutputData()
        {
            Result = new Object();
            Error = new List<string>();
        }
        public Object Result { get; set; }
    }
    
    public class ValidationAction : IAction
    {
        public IOutputData Action(IInputData actionData)
        {
            ValidationActionData actionInputData = actionData as ValidationActionData;
            ValidationActionOutputData validationActionOutputData = new ValidationActionOutputData();
            // Success starts false so that every early return reports failure.
            validationActionOutputData.Success = false;
            IEnterpriseHelper iEnterpriseHelper = ProcessorHelper.GetProcessor<IEnterpriseHelper>(actionInputData.ProductType.ToString());

            ServerValidationResult serverValidationResult = iEnterpriseHelper.ValidateRolesforserver(actionInputData.ServerParams);
            // If LicenseServerParam has no ArrayOfLicense child, Element returns null and ToString
            // throws. The child is serialized and reparsed so that ValidateLicense receives it as
            // a standalone document.
            string licenseData = actionInputData.LicenseServerParam.Element("ArrayOfLicense").ToString();
            Talberen.Core.ServerInfrastructure.Interfaces.LicenseValidationResult licenseValidationResult = iEnterpriseHelper.ValidateLicense(XDocument.Parse(licenseData));

            // The license is checked first, so when both checks fail only "INVALID_LICENSE" is
            // reported.
            if (!licenseValidationResult.LicenseValid)
            {
                validationActionOutputData.Error.Add("INVALID_LICENSE");
                return validationActionOutputData;
            }

            if (serverValidationResult.CanExecuteAction == false)
            {
                validationActionOutputData.Error.Add("NO_POLICY_ROLES");
                return validationActionOutputData;
            }
            validationActionOutputData.Success = true;
            return validationActionOutputData;
        }
    }   
}
