/*
 * Request body choosing the device category for install instructions; Category is required.
 */
using System.ComponentModel.DataAnnotations;
using TaskManager.Common.Devices;

namespace TaskManager.Client.Api.Users.Models;

public class InstallInstructionsRequestModel
{
    [Required]
    public DeviceCategory Category { get; set; }
}
