/*
 * Registered device row that links to its Devregistration through a virtual navigation property.
 * SubmissionDate is a typed offset, while UpdatedDate is a raw string.
 */
#nullable disable
using System;
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.Entities.v1;

public partial class Devregistereddevice
{
    /// <summary>
    /// Uuid is the key; DeviceUUID and RegistrationUUID are ordinary columns with no uniqueness
    /// rule here.
    /// </summary>
    [Key]
    public string Uuid { get; set; }
    public string Model { get; set; }
    public DateTimeOffset? SubmissionDate { get; set; }
    public string RegistrationCompositeKey { get; set; }
    public string DeviceFirmware { get; set; }
    public string DeviceSerial { get; set; }
    public string RegistrationUUID { get; set; }
    public string DeviceUUID { get; set; }
    public string UpdatedDate { get; set; }
    public string FriendlyName { get; set; }

    public virtual Devregistration Registration { get; set; }
}
