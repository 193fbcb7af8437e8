/*
 * Names the numeric response codes and sorts them into three static lists: success, failure and
 * in-progress. A caller can cast a returned integer to WalletResponseCode and test it with
 * Contains against SUCCESS_STATES, FAIL_STATES or TRANSITION_STATES. Every named member sits in
 * exactly one list. Success alone counts as success, Processing alone as in-progress, and every
 * other member as failure. The lists are built once, when the class is first used, and no call
 * order is required.
 */
using System.Collections.Generic;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient
{
    /// <summary>
    /// Static holder, so nothing is instantiated. The enum and the three lists are reached through
    /// the class name, and the lists are initialized when the class is first touched.
    /// </summary>
    public static class ResponseCode
    {
        /// <summary>
        /// Every member has an explicit value, so the numbers, not the declaration order, decide
        /// what a cast from an integer yields; for example (WalletResponseCode)602 is
        /// InsufficientFunds. An integer with no named member, such as 138, still casts without
        /// error but matches none of the three lists.
        /// </summary>
        public enum WalletResponseCode
        {
            /// <summary>
            /// Zero is the default of any enum, so a field of this type that is never assigned
            /// reads as Success and lands in SUCCESS_STATES.
            /// </summary>
            Success = 0,
            /// <summary>
            /// The only member placed in TRANSITION_STATES.
            /// </summary>
            Processing = 1,
            /// <summary>
            /// Value 2 sits beside Success and Processing but is listed in FAIL_STATES.
            /// </summary>
            CustomerEligible = 2,
            CommandNotFound = 100,
            InvalidPartnerIdentifier = 101,
            InvalidCardNumber = 102,
            InvalidCardHolderName = 103,
            InvalidExpiryDate = 104,
            InvalidExpiryMonth = 105,
            InvalidExpiryYear = 106,
            InvalidSecurityCode = 107,
            InvalidMerchantIdentifier8 = 108,
            MissingParameter = 109,
            InvalidExtraParameter = 110,
            InvalidParameterFormat = 111,
            OrderReferenceAlreadyExists = 112,
            /// <summary>
            /// Listed in FAIL_STATES, not TRANSITION_STATES, so only code 1 counts as in-progress
            /// and 113 is handled as a failure.
            /// </summary>
            TransactionStillProcessing = 113,
            InvalidCardToken = 114,
            OrderClosed = 115,
            InvalidPaymentRoute = 116,
            OrderReferenceDoesNotExist = 117,
            InvalidAccountHolderID = 118,
            TransactionReferenceAlreadyExist = 119,
            TransactionReferenceDoesNotExist = 120,
            CardHasBeenDeleted = 121,
            CardAlreadyVerified = 122,
            InvalidIntegratorIdentifier = 123,
            TerminalInactive = 124,
            QrGeneratingIsDisabled = 125,
            NoDeployedTerminalsFound = 126,
            NoIntegratorFound = 127,
            NoTerminalFound = 128,
            NoIntegratorSettingsFound = 129,
            BeaconNotFound = 130,
            FailedToRetrieveBeacon = 131,
            NoQRCodeSettingsFound = 132,
            DuplicateAccountHolderMemberId = 133,
            DuplicateAccountholderUserId = 134,
            TerminalAlreadyRegistered = 135,
            BeaconAlreadyDeployed = 136,
            TerminalAlreadyDeployed = 137,
            /// <summary>
            /// Values jump from 137 to 139 here, so 138 has no name. The later gaps are 142, 154 to
            /// 156, 161 and 164 to 179.
            /// </summary>
            NoStoreFound = 139,
            CashierNotReadyYet = 140,
            InvalidQRCode = 141,
            CouldntProcessTransaction = 143,
            FailedConfirmCardVerification = 144,
            TerminalBusy = 145,
            ProgramIsNotEnabled = 146,
            InvalidVerificationAmount = 147,
            LMSOperationsRestricted = 148,
            DuplicateTerminalOrderReference = 149,
            InvalidloginData = 150,
            CardAlreadyExists = 151,
            ConversationCannotBeFound = 152,
            ConversationCannotBeAborted = 153,
            InvalidPaymentOption = 157,
            ServiceInactive = 158,
            RefundAmountExceedsCaptureAmount = 159,
            CaptureAmountExceedsAuthorizeAmount = 160,
            OperationNotAllowed = 162,
            RefundAmountExceedsPaymentAmount = 163,
            PaymentLLinkAlreadyProcessed = 180,
            PaymentLinkIsStillProcessing = 181,
            PaymentLinkHasExpired = 182,
            PaymentLinkIsCancelled = 183,
            InvalidTerminalPin = 184,
            NotFound = 185,
            UnknownError = 500,
            Unauthorized = 501,
            /// <summary>
            /// Declared before 600 but valued 700. Comparisons and sorting use the number, so this
            /// member sorts after every 6xx code. It is listed in FAIL_STATES.
            /// </summary>
            TransactionProcessed = 700,
            TransactionDeclined = 600,
            Secure3DCheckFailed = 601,
            InsufficientFunds = 602,
            InsufficientRewardsBalance = 603,
            CardAuthenticationFailed = 604,
            /// <summary>
            /// A separate member from InsufficientRewardsBalance (603), and both are in
            /// FAIL_STATES. A membership test treats them alike, while a test against one named
            /// member misses the other.
            /// </summary>
            InsufficientRewardsBalance605 = 605,
            CustomerNotEligible = 606,
            FailedToCheckEligibility = 607,
            FailedToCloseTransaction = 608,
            BlockedHighRiskTransaction = 630,
            /// <summary>
            /// 800 is the highest value in the enum.
            /// </summary>
            ErrorinCallingExternalApi = 800
        }

        /// <summary>
        /// Holds one entry, Success (0), so Contains on this list is true only for that value.
        /// </summary>
        public static List<WalletResponseCode> SUCCESS_STATES = new List<WalletResponseCode>(){
            ResponseCode.WalletResponseCode.Success
        };

        /// <summary>
        /// Holds 79 entries: every member except Success and Processing, so each named member
        /// belongs to exactly one of the three lists. Contains scans linearly, up to 79 comparisons
        /// per lookup. These are public static lists that can be changed and are shared by the
        /// whole process, so an Add or Remove anywhere changes the result for every caller.
        /// </summary>
        public static List<WalletResponseCode> FAIL_STATES = new List<WalletResponseCode>(){
            ResponseCode.WalletResponseCode.CustomerEligible,
            ResponseCode.WalletResponseCode.CommandNotFound,
            ResponseCode.WalletResponseCode.InvalidPartnerIdentifier,
            ResponseCode.WalletResponseCode.InvalidCardNumber,
            ResponseCode.WalletResponseCode.InvalidCardHolderName,
            ResponseCode.WalletResponseCode.InvalidExpiryDate,
            ResponseCode.WalletResponseCode.InvalidExpiryMonth,
            ResponseCode.WalletResponseCode.InvalidExpiryYear,
            ResponseCode.WalletResponseCode.InvalidSecurityCode,
            ResponseCode.WalletResponseCode.InvalidMerchantIdentifier8,
            ResponseCode.WalletResponseCode.MissingParameter,
            ResponseCode.WalletResponseCode.InvalidExtraParameter,
            ResponseCode.WalletResponseCode.InvalidParameterFormat,
            ResponseCode.WalletResponseCode.OrderReferenceAlreadyExists,
            ResponseCode.WalletResponseCode.TransactionStillProcessing,
            ResponseCode.WalletResponseCode.InvalidCardToken,
            ResponseCode.WalletResponseCode.OrderClosed,
            ResponseCode.WalletResponseCode.InvalidPaymentRoute,
            ResponseCode.WalletResponseCode.OrderReferenceDoesNotExist,
            ResponseCode.WalletResponseCode.InvalidAccountHolderID,
            ResponseCode.WalletResponseCode.TransactionReferenceAlreadyExist,
            ResponseCode.WalletResponseCode.TransactionReferenceDoesNotExist,
            ResponseCode.WalletResponseCode.CardHasBeenDeleted,
            ResponseCode.WalletResponseCode.CardAlreadyVerified,
            ResponseCode.WalletResponseCode.InvalidIntegratorIdentifier,
            ResponseCode.WalletResponseCode.TerminalInactive,
            ResponseCode.WalletResponseCode.QrGeneratingIsDisabled,
            ResponseCode.WalletResponseCode.NoDeployedTerminalsFound,
            ResponseCode.WalletResponseCode.NoIntegratorFound,
            ResponseCode.WalletResponseCode.NoTerminalFound,
            ResponseCode.WalletResponseCode.NoIntegratorSettingsFound,
            ResponseCode.WalletResponseCode.BeaconNotFound,
            ResponseCode.WalletResponseCode.FailedToRetrieveBeacon,
            ResponseCode.WalletResponseCode.NoQRCodeSettingsFound,
            ResponseCode.WalletResponseCode.DuplicateAccountHolderMemberId,
            ResponseCode.WalletResponseCode.DuplicateAccountholderUserId,
            ResponseCode.WalletResponseCode.TerminalAlreadyRegistered,
            ResponseCode.WalletResponseCode.BeaconAlreadyDeployed,
            ResponseCode.WalletResponseCode.TerminalAlreadyDeployed,
            ResponseCode.WalletResponseCode.NoStoreFound,
            ResponseCode.WalletResponseCode.CashierNotReadyYet,
            ResponseCode.WalletResponseCode.InvalidQRCode,
            ResponseCode.WalletResponseCode.CouldntProcessTransaction,
            ResponseCode.WalletResponseCode.FailedConfirmCardVerification,
            ResponseCode.WalletResponseCode.TerminalBusy,
            ResponseCode.WalletResponseCode.ProgramIsNotEnabled,
            ResponseCode.WalletResponseCode.InvalidVerificationAmount,
            ResponseCode.WalletResponseCode.LMSOperationsRestricted,
            ResponseCode.WalletResponseCode.DuplicateTerminalOrderReference,
            ResponseCode.WalletResponseCode.InvalidloginData,
            ResponseCode.WalletResponseCode.CardAlreadyExists,
            ResponseCode.WalletResponseCode.ConversationCannotBeFound,
            ResponseCode.WalletResponseCode.ConversationCannotBeAborted,
            ResponseCode.WalletResponseCode.InvalidPaymentOption,
            ResponseCode.WalletResponseCode.ServiceInactive,
            ResponseCode.WalletResponseCode.RefundAmountExceedsCaptureAmount,
            ResponseCode.WalletResponseCode.CaptureAmountExceedsAuthorizeAmount,
            ResponseCode.WalletResponseCode.OperationNotAllowed,
            ResponseCode.WalletResponseCode.RefundAmountExceedsPaymentAmount,
            ResponseCode.WalletResponseCode.PaymentLLinkAlreadyProcessed,
            ResponseCode.WalletResponseCode.PaymentLinkIsStillProcessing,
            ResponseCode.WalletResponseCode.PaymentLinkHasExpired,
            ResponseCode.WalletResponseCode.PaymentLinkIsCancelled,
            ResponseCode.WalletResponseCode.InvalidTerminalPin,
            ResponseCode.WalletResponseCode.NotFound,
            ResponseCode.WalletResponseCode.UnknownError,
            ResponseCode.WalletResponseCode.Unauthorized,
            ResponseCode.WalletResponseCode.TransactionProcessed,
            ResponseCode.WalletResponseCode.TransactionDeclined,
            ResponseCode.WalletResponseCode.Secure3DCheckFailed,
            ResponseCode.WalletResponseCode.InsufficientFunds,
            ResponseCode.WalletResponseCode.InsufficientRewardsBalance,
            ResponseCode.WalletResponseCode.CardAuthenticationFailed,
            ResponseCode.WalletResponseCode.InsufficientRewardsBalance605,
            ResponseCode.WalletResponseCode.CustomerNotEligible,
            ResponseCode.WalletResponseCode.FailedToCheckEligibility,
            ResponseCode.WalletResponseCode.FailedToCloseTransaction,
            ResponseCode.WalletResponseCode.BlockedHighRiskTransaction,
            ResponseCode.WalletResponseCode.ErrorinCallingExternalApi,
        };

        /// <summary>
        /// Holds Processing (1) only. Processing is in neither other list, so checking this list
        /// tells an in-progress result from a final one.
        /// </summary>
        public static List<WalletResponseCode> TRANSITION_STATES = new List<WalletResponseCode>(){
            ResponseCode.WalletResponseCode.Processing,
        };
    }
}
