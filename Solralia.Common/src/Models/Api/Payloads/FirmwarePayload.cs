/*
 * Describes a device's firmware report as version strings for its main software and individual
 * components, plus region and hardware revision; only PrimarySoftwareVer is marked Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.Api.Payloads
{
    public class FirmwarePayload
    {
        [Required]
        public string PrimarySoftwareVer { get; set; }
        public string Region { get; set; }

        public string HwRevision { get; set; }

        
        /// <summary>
        /// Component versions are optional, so an absent one stays null.
        /// </summary>
        public string McuVer { get; set; }
        public string DspVer { get; set; }
        public string HdmiVer { get; set; }
        public string LeftSurroundVer { get; set; }
        public string RightSurroundVer { get; set; }
        public string SurrTxVer { get; set; }
        public string SubRxVer { get; set; }
        public string SubTxVer { get; set; }
        public string SubVersion { get; set; }
        public string BluetoothVer { get; set; }
        public string GooglePlayVer { get; set; }
        public string AirplayVer { get; set; }
        public string SpotifyVer { get; set; }
        
    }
}
