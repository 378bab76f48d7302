/*
 * Shows switches for music, sound and notifications bound to the current settings, and a
 * privacy-policy button that opens an external page. Each switch change writes its setting and
 * records a metrics event with ON or OFF. Before the notifications switch is set, the flag may be
 * silently reset when no push token exists. A notification observer keeps the switch in step when
 * that flag changes silently. Closing the popup during a level reopens the pause popup.
 */
using UnityEngine;

public class PopupSettings2 : Popup2
{
    public UISwitch2 musicSwitch;

    public UISwitch2 soundSwitch;

    public UISwitch2 notificationSwitch;

    public UIButtonNative privacyPolicy;

    public static PopupSettings2 sharedPopup = null;

    public static PopupSettings2 openSharedPopup()
    {
        if (null == sharedPopup)
        {
            PopupSettings2 popup = Helper.loadNativeUIElement("SettingsPopup2").GetComponent<PopupSettings2>();
            sharedPopup = popup;
        }
        else
        {
            // An existing instance is reactivated, so a deactivated settings popup is shown again
            // rather than recreated.
            sharedPopup.gameObject.SetActive(true);
        }
        return sharedPopup;
    }

    protected override string metricsTrackerGroup()
    {
        return "Popup Settings";
    }

    protected override void init()
    {
        base.init();
        musicSwitch.isOn = Settings.currentSettings.musicEnabled;
        soundSwitch.isOn = Settings.currentSettings.sfxEnabled;
        // Passes whether no push token is known. The notifications switch below reads the flag
        // only after this possible reset.
        Settings.currentSettings.silentResetNotificationsEnabledFlagIfMust(null == PushNotificationService.sharedService.token);
        notificationSwitch.isOn = Settings.currentSettings.notificationsEnabled;
        musicSwitch.switchAction = delegate(UISwitch2 sender) {
            trackEvent("music", sender.isOn ? "ON" : "OFF");
            Settings.currentSettings.musicEnabled = sender.isOn;
        };
        soundSwitch.switchAction = delegate(UISwitch2 sender) {
            trackEvent("sound", sender.isOn ? "ON" : "OFF");
            Settings.currentSettings.sfxEnabled = sender.isOn;
        };
        notificationSwitch.switchAction = delegate(UISwitch2 sender) {
            trackEvent("notifications", sender.isOn ? "ON" : "OFF");
            Settings.currentSettings.notificationsEnabled = sender.isOn;
        };
        privacyPolicy.trigger = delegate(UIButtonNative sender) {
            Application.OpenURL("http://game-site.example/privacy.html");
        };
        NotificationCenter.defaultCenter.addObserver(this, "kSettingsDidSilentChangeNotificationsOptionNotification", delegate(Notification aNotification) {
            // Updates the switch directly instead of going through switchAction, and records the
            // new value as a notifications event.
            trackEvent("notifications", Settings.currentSettings.notificationsEnabled ? "ON" : "OFF");
            notificationSwitch.isOn = Settings.currentSettings.notificationsEnabled;
        });
    }

    public override void onBack()
    {
        if (Level.currentLevel != null)
        {
            // The pause popup is opened before this one closes, so play returns to the pause
            // screen rather than straight to the level.
            PopupPauseGame2.openSharedPopup();
        }
        base.onBack();
    }
}
