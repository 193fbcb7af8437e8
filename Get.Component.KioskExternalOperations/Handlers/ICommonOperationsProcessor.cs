using System;
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Common.Responses;

namespace Get.Component.KioskExternalOperations.Handlers
{
    /// <summary>
    /// The plugin's answers to the kiosk's external operations. Throw
    /// Get.Component.ExternalOperations.Exeptions.ExternalOperationException to answer with an error code.
    /// </summary>
    public interface ICommonOperationsProcessor
    {
        /// <summary>The entries the kiosk prints on the receipt of the order.</summary>
        List<AdditionalPrintInfoResponse> AdditionalPrintInformationOperation(Guid orderId);
    }
}
