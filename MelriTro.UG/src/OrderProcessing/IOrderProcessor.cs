/*
 * Handles order, license-move and settings XML. ProcessOrder also takes a user profile id and
 * defaults to off-premise execution, while the other two default to on-premise execution.
 */
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.OrderProcessing
{
    public interface IOrderProcessor
    {
        Task<OrderResult> ProcessOrder(string orderXml, Guid userProfileId, bool onPremiseExecution = false);
        OrderProvisioningResult ProcessLicenseMovesXml(string licenseMovesXml, bool onPremiseExecution = true);
        Task<OrderProvisioningResult> ProcessSettingsXml(string settingsXml, bool onPremiseExecution = true);
    }
}
