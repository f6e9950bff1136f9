/*
 * Two byte-backed enums. ActivationProcessState sets every value from 1 to 17 explicitly, so it
 * has no 0 member, and a new state needs an unused number no higher than 255.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum ActivationCodeType : byte
    {
        LicenseOrder = 1,
        LicenseMovesChange = 2
    }

    public enum ActivationProcessState : byte
    {
        Created = 1,
        ProcessingStarted = 2,
        XMLDownloaded = 3,
        ErrorDownloadingXML = 4,
        ValidationInProgress = 5,
        ValidationFailed = 6,
        ProvisioningInProgress = 7,
        Errored = 8,
        Completed = 9,
        FailedToQueue = 10,
        LicenseFileTemperedOrInvalid = 11,
        Starting = 12,
        SentToCrm = 13,
        LicenseCreated = 14,
        FailedToCreateLicense = 15,
        FailedToSendToCRM = 16,
        LicenseFileWriteFailed = 17
    }
}
