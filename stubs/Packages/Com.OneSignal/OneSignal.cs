// Stand-in for Com.OneSignal (3.x API): there is no push service here. The init chain keeps its
// settings and the notification-opened handler (SendNotificationOpened raises it, as a tap on a
// push would); IdsAvailable answers with a player id made once per run.
using System;
using System.Collections.Generic;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

    public class OSPermission { }

    public class OSNotificationPayload
    {
        public Dictionary<string, object> additionalData;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public delegate void IdsAvailableCallback(string playerID, string pushToken);
}

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        private readonly string playerId = Guid.NewGuid().ToString();

        public string AppId { get; private set; }
        public OSInFocusDisplayOption InFocusDisplayType { get; private set; }
        private NotificationOpened notificationOpened;

        public Builder StartInit(string appId) => new Builder(this, appId);

        public void IdsAvailable(IdsAvailableCallback callback) => callback(playerId, null);

        /// <summary>The user opens a push notification.</summary>
        public void SendNotificationOpened(OSNotificationOpenedResult result) => notificationOpened?.Invoke(result);

        public class Builder
        {
            private readonly OneSignal owner;
            private readonly string appId;
            private OSInFocusDisplayOption display;
            private NotificationOpened opened;

            internal Builder(OneSignal owner, string appId) { this.owner = owner; this.appId = appId; }

            public Builder InFocusDisplaying(OSInFocusDisplayOption option) { display = option; return this; }

            public Builder HandleNotificationOpened(NotificationOpened handler) { opened = handler; return this; }

            public void EndInit()
            {
                owner.AppId = appId;
                owner.InFocusDisplayType = display;
                owner.notificationOpened = opened;
            }
        }
    }
}
