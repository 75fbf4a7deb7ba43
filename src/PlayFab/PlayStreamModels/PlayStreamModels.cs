/*
 * Serializable data holders for PlayFab PlayStream event payloads: ad attribution,
 * push-notification registration, linked login accounts, player statistics and event trigger
 * history. They hold values only and contain no logic.
 */
using System;

namespace PlayFab.PlayStreamModels
{
    [Serializable]
    public class AdCampaignAttribution
    {
        public string Platform { get; set; }
        public string CampaignId { get; set; }
        public DateTime AttributedAt { get; set; }
    }

    [Serializable]
    public class PushNotificationRegistration
    {
        /// <summary>
        /// Nullable enum types let a missing platform stay null instead of falling back to the
        /// enum's first value.
        /// </summary>
        public PushNotificationPlatform? Platform { get; set; }
        public string NotificationEndpointARN { get; set; }
    }

    [Serializable]
    public class PlayerLinkedAccount
    {
        public LoginIdentityProvider? Platform { get; set; }
        public string PlatformUserId { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
    }

    [Serializable]
    public class PlayerStatistic
    {
        public string Id { get; set; }
        public int StatisticVersion { get; set; }
        public int StatisticValue { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public class PlayStreamEventHistory
    {
        public string ParentTriggerId { get; set; }
        public string ParentEventId { get; set; }
        public bool TriggeredEvents { get; set; }
    }
}
