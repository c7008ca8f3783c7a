// Stand-in for the InteractiveAlert library as this app calls it: an alert opens on the device
// screen (StandIn.Device.Alerts) with an OK button when OkButton is set and a Cancel button when
// CancelButton is set or the alert is cancellable; answering a button runs its Action and closes
// the alert, and disposing the handle closes it.
using System;

namespace InteractiveAlert
{
    public enum InteractiveAlertStyle
    {
        Processing,
        Success,
        Error,
        Warning
    }

    public class InteractiveActionButton
    {
        public Action Action { get; set; }
    }

    public class InteractiveAlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public InteractiveAlertStyle Style { get; set; }
        public InteractiveActionButton OkButton { get; set; }
        public InteractiveActionButton CancelButton { get; set; }
        public bool IsCancellable { get; set; }
    }

    public class InteractiveAlerts
    {
        public static InteractiveAlerts Instance { get; } = new InteractiveAlerts();

        public IDisposable ShowAlert(InteractiveAlertConfig config)
        {
            var alert = new StandIn.DeviceAlert { Title = config.Title, Message = config.Message };
            if (config.OkButton != null)
                alert.Buttons.Add("OK");
            if (config.CancelButton != null || config.IsCancellable)
                alert.Buttons.Add("Cancel");

            // The button's Action is read when it is pressed: callers may add to it after showing.
            alert.Answer = text =>
            {
                InteractiveActionButton button;
                if (config.OkButton != null && string.Equals(text, "OK", StringComparison.OrdinalIgnoreCase))
                    button = config.OkButton;
                else if (alert.Buttons.Contains("Cancel") && string.Equals(text, "Cancel", StringComparison.OrdinalIgnoreCase))
                    button = config.CancelButton;
                else
                    return;
                button?.Action?.Invoke();
                StandIn.Device.Close(alert);
            };

            StandIn.Device.Open(alert);
            return new Handle(alert);
        }

        class Handle : IDisposable
        {
            readonly StandIn.DeviceAlert alert;

            public Handle(StandIn.DeviceAlert alert)
            {
                this.alert = alert;
            }

            public void Dispose()
            {
                StandIn.Device.Close(alert);
            }
        }
    }
}
