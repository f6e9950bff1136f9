/*
 * Gets a processor implementation for a product type from ClientCompositionHelper. It throws
 * instead of returning null when the product type is empty or no implementation is registered for
 * it.
 */
using System;
using Talberen.Core.ServerHelper.Enums;
using Talberen.Core.FinxServiceProxy.Services;
using Talberen.Core.ServerInfrastructure.Helpers;
using Talberen.Core.FinxServiceProxy.Data.Constants;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Core.ServerInfrastructure.Interfaces;
using Talberen.Core.ClientUtility;
using Talberen.Core.Datasource;
using System.IO.Compression;
using System.Data.SqlClient;
using System.Data.Common;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.DataSource;
using someENT = Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.ServerInfrastructure;

namespace Talberen.Server.Description
{
    public static class ProcessorHelper
    {
        /// <summary>
        /// Both failure cases throw a plain Exception, so callers can use the returned processor
        /// without checking it for null.
        /// </summary>
        public static T GetProcessor<T>(string productType) where T : class
        {
            if (string.IsNullOrEmpty(productType))
            {
                throw new Exception("TextRes.SVR_WRK_OF_UnavailableProductType");
            }

            T processor = ClientCompositionHelper.GetObject<T>(productType);

            if (processor == null)
            {
                throw new Exception(string.Format("TextRes.SVR_WRK_OF_NoProcessorForProduct, productType"));
            }


            return processor;
        }
    }
}
