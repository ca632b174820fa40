/*
 * Groups the shared enumerations for firmware release levels, device firmware upgrade progress and
 * target environment; every member has an explicit numeric value.
 */
namespace Solralia.Common
{
    public static class Enums
    {
        // Level of release candidate for firmware versions
        public enum FirmwareUpdateAvailabilityStatusEnum
        {
            Alpha = 1,
            Beta = 2,
            Release = 3,
            /// <summary>
            /// Numbered 4 though listed last; the values, not the order, define the stored number.
            /// </summary>
            Dev_aka_Private = 4
        }

        public enum FirmwareUpgradeStatusEnum
        {
            /// <summary>
            /// Zero is the enum default, so a status missing from JSON input stays NotProvided.
            /// </summary>
            NotProvided = 0,
            GetFirmwareFiles = 1,
            DownloadFirmware = 2,
            DownloadFirmwareError = 3,
            InvalidFirmwareSha1 = 4,
            ValidFirmwareSha1 = 5,
            StartDfu = 6,
            AbortDfu = 7,
            ConnectionLostWillRetry = 8,
            ConnectionLostRetryExceeded = 9,
            FirmwareTransferred = 10,
            FirmwareCommitted = 11,
            FirmwareCommitError = 12,
            DfuSuccess = 13,
            FirmwareCommitConnectionLostWillRetry = 14,
            FirmwareCommitConnectionLostRetryExceeded = 15,
            GetFirmwareFilesError = 16,
            SoftwareUpdateManualFailure = 17,
            SoftwareUpdateManualSuccess = 18,
            SoftwareUpdateManualUserSuccess = 19,
            SoftwareUpdateManualUserFailure = 20
        }

        public enum TargetEnvironmentEnum
        {
            /// <summary>
            /// Zero is the enum default, so JsonIgnore'd TargetEnvironment properties read NotSet
            /// until code assigns them.
            /// </summary>
            NotSet = 0,
            Dev = 1,
            Prod = 2
        }
    }
}
