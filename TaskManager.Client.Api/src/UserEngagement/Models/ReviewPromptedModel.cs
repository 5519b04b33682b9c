/*
 * Request body naming the device and the app platform on which a review prompt was shown.
 */
namespace TaskManager.Client.Api.UserEngagement.Models;

public class ReviewPromptedModel
    {
        public string DeviceUuid { get; set; }
        public string AppPlatform { get; set; }
    }
