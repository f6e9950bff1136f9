/*
 * Mutable state for one order. ParseOrderXml fills the order parts, renewal flag, validity and
 * error fields; members it does not set keep their defaults until other code assigns them.
 */
using System;
using System.Collections.Generic;

using MelriTro.DAL;

namespace MelriTro.UG.OrderProcessing
{
    public class OrderProcessingContext
    {
        public BaseOrder Order { get; set; }
        public string OrderXml { get; set; }
        public string TargetEnvironment { get; set; }
        public AccountInfo AccountInfo { get; set; }
        public OrderInfo OrderInfo { get; set; }
        public List<Foundation> Foundations { get; set; }
        public List<License> LicensesToCreate { get; set; }
        public List<License> LicensesToUpdate { get; set; }
        public string LicenseType { get; set; }
        /// <summary>
        /// IsMigrationOrder and LicensesCreated are public fields with initial values rather than
        /// properties; LicensesCreated starts as an empty string, not null.
        /// </summary>
        public bool IsMigrationOrder = false;
        public bool IgnoreFCEmail { get; set; }
        public string LicensesCreated = "";
        public bool IsCustomerNew { get; set; }
        public bool IsEvalOrder { get; set; }
        public bool IsRenewalOrder { get; set; }
        public bool InEvaluation { get; set; }
        public bool IsEvaluationRenewal { get; set; }
        public Tenant Customer { get; set; }
        public Guid UserProfileId { get; set; }
        public string XsdSchemaPath { get; set; }
        public string ActivationCode { get; set; }
        public OrderResult OrderProvisioningResult { get; set; }
        /// <summary>
        /// Set true by the parser only after deserialization and validation succeed; its failure
        /// path sets it false and fills OrderXmlError and FaultCode.
        /// </summary>
        public bool OrderXmlValid { get; set; }
        public string OrderXmlError { get; set; }
        public Guid ConnectOrderId { get; set; }
        public long AllowedMoves { get; set; }
        public string FaultCode { get; set; }
        public long ActivationId { get; set; }
        public long OnPremiseCustomerId { get; set; }
    }
}
