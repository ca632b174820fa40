/*
 * Maps a registered device keyed by a string Uuid, with serial, model, firmware, friendly name and
 * dates. It also stores its registration's key strings and a navigation to that Registration.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class Registereddevice
    {
        [System.ComponentModel.DataAnnotations.Key]
        public String Uuid { get; set; }
        public String DeviceSerial { get; set; }
        public String Model { get; set; }
        public DateTimeOffset? SubmissionDate { get; set; }
        public String RegistrationCompositeKey { get; set; }
        public String DeviceFirmware { get; set; }
        public String RegistrationUUID { get; set; }
        public String UpdatedDate { get; set; }

        public String FriendlyName { get; set; }
        /// <summary>
        /// Navigation to the related Registration; it is virtual so a derived proxy can override
        /// it.
        /// </summary>
        public virtual Registration Registration { get; set; }
    }
}
