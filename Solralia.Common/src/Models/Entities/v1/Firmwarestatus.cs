/*
 * Records one firmware status report from a device: time, serial and MAC, current and target
 * version, mobile app platform and version, submitting IP, product id and an integer Status.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class Firmwarestatus
    {
        /// <summary>
        /// Inside this class the name DateTime refers to this string property, not to
        /// System.DateTime.
        /// </summary>
        public String DateTime { get; set; }
        public String DeviceSerial { get; set; }
        public String TargetVersion { get; set; }
        public String MobileAppPlatform { get; set; }
        public Int32 Status { get; set; }
        public String MacAddress { get; set; }
        public String MobileAppVersion { get; set; }
        public String SubmittingIP { get; set; }
        public String CurrentVersion { get; set; }
        public String ProductID { get; set; }
    }
}
