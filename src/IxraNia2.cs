/*
 * Keeps one root component alive across scene loads and sets up the app's startup reactions
 * through NotificationCenter observers. Awake claims the static sharedInstance or destroys any
 * later duplicate. Start opens the main menu and registers four observers, and OnDestroy removes
 * them and clears the static slot. The save-game download observer runs a first-launch path once,
 * guarded by a flag on this instance. On later downloads it rebuilds whichever of the level editor
 * or map is open. registerForPushNotifications is shared by that first-launch path and by the
 * settings-change observer.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(PrefabManager))]
[RequireComponent(typeof(PrefabManagerSound))]
[RequireComponent(typeof(Session))]
[RequireComponent(typeof(LevelBuilder))]
[RequireComponent(typeof(AdManager))]
[RequireComponent(typeof(GameCenterManager))]
public class IxraNia2 : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake and cleared in OnDestroy only by that same instance.
    /// </summary>
    public static IxraNia2 sharedInstance = null;

    /// <summary>
    /// False until the first save-game download notification arrives; it separates the one-time
    /// startup path from later reloads.
    /// </summary>
    bool m_downloadSaveGameNotificationOnceToken;

    void Awake()
    {
        if (null == sharedInstance)
        {
            sharedInstance = this;
            // The object survives scene changes, so the observers registered in Start stay
            // attached.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            if (this != sharedInstance)
            {
                Debug.LogWarning("IxraNia instance already exists. " + gameObject.name + " will be destroyed");
                // The duplicate is removed at once, so its Start never runs and no second set of
                // observers is registered; its OnDestroy leaves sharedInstance alone because of
                // the equality check there.
                DestroyImmediate(gameObject);
            }
        }
    }

    void Start()
    {
        MainMenu2.openSharedMenu(true);

        // The observer removes itself inside the dispatched block rather than at delivery, and it
        // clears the menu's loading mode only if a menu exists and is still loading.
        NotificationCenter.defaultCenter.addObserver(this, "kSessionMetaDataRequestEndedNotification", delegate (Notification aNotification)
        {
            Engine.sharedEngine.dispatchMedium(delegate
            {
                NotificationCenter.defaultCenter.removeObserver(this, "kSessionMetaDataRequestEndedNotification");

                if (null != MainMenu2.sharedMenu && MainMenu2.sharedMenu.isInLoadingMode) {
                    MainMenu2.sharedMenu.isInLoadingMode = false;
                }
            });
        });

        NotificationCenter.defaultCenter.addObserver(this, "kSessionDidDownloadSaveGameNotification", delegate (Notification aNotification)
        {
            // The first download builds fresh MapInfo and opens the map, then authenticates,
            // starts ads and registers for push. Later downloads only rebuild what is open, with
            // the level editor checked before the map; if neither is open, nothing happens.
            if (!m_downloadSaveGameNotificationOnceToken)
            {
                m_downloadSaveGameNotificationOnceToken = true;
                MapInfo.sharedMapInfo = new MapInfo();
                Map.openSharedMap();


                // The authentication result is used only to cache the display name, so a failure
                // leaves the cached name as it was.
                GameCenterManager.sharedManager.gameCenter.authenticate(delegate (bool success)
                {
                    if (success)
                    {
                        Session.sharedSession.gameCenterUserDisplayNameCached = GameCenterManager.sharedManager.gameCenter.userDisplayName;
                    }
                });


                AdManager.sharedManager.startAndInitializeIfNeeded();

                registerForPushNotifications();
            }
            else if (LevelEditor.sharedLevelEditor)
            {
                MapInfo.sharedMapInfo = new MapInfo();
                Map.reopenSharedMap();
                HudMap2.activateSharedHudMap(false);
                Map.activateSharedMap(false);
                // The editor is reopened with a builder delegate that reads editableLevelMeta from
                // the session's base metadata.
                LevelEditor.reopenSharedLevelEditor(delegate ()
                {
                    return LevelBuilder.sharedLevelBuilder.buildLevelEditorWithMetaData(Session.sharedSession.myBaseMeta.editableLevelMeta);
                });
            }
            else if (Map.sharedMap)
            {
                MapInfo.sharedMapInfo = new MapInfo();
                Map.reopenSharedMap();
            }
        });


        NotificationCenter.defaultCenter.addObserver(this, "kSettingsDidChangeNotificationsOptionNotification", delegate (Notification aNotification)
        {
            registerForPushNotifications();
        });

        #region AdId.AOBRewardGems
        // Only rewarded-ad callbacks whose place is "aob_rewardGems" grant anything, and the
        // amount comes from the notification's reward value.
        NotificationCenter.defaultCenter.addObserver(this, "AdProviderNotification.kRewardedAd", delegate (Notification aNotification)
        {
            var userInfo = aNotification.userInfo;

            // A missing place gives null, which matches no place.
            var place = userInfo.stringValueForKey("place", null);
            if ("aob_rewardGems".Equals(place))
            {
                var rewardGems = userInfo.intValueForKey("reward", 0);
                // A zero, negative or missing reward (which defaults to 0) commits nothing.
                if (rewardGems > 0)
                {
                    // A fresh UserStatusMeta with only gold set is committed, so a reward of 5
                    // commits gold = 5.
                    var userStatus = new UserStatusMeta();
                    userStatus.gold = rewardGems;
                    Session.sharedSession.commitUserStatusMeta(userStatus, true);
                }
            }
        });
        #endregion
    }

    void OnDestroy()
    {
        NotificationCenter.defaultCenter.removeObserver(this, null);
        // For a destroyed duplicate this check fails, which keeps the live instance's slot intact.
        if (sharedInstance == this)
        {
            sharedInstance = null;
        }
    }

    /// <summary>
    /// Called on the first save-game download and on every notifications-setting change. With
    /// notifications on, it reuses an existing push token or requests one. With them off, it
    /// registers the literal "-1" with the session. Every completion callback ignores both session
    /// and error.
    /// </summary>
    internal void registerForPushNotifications()
    {
        if (Settings.currentSettings.notificationsEnabled)
        {
            if (null != PushNotificationService.sharedService.token)
            {
                Session.sharedSession.registerPushNotificationToken(PushNotificationService.sharedService.token, delegate (Session session, Error error) {
                });
            }
            else
            {
                PushNotificationService.sharedService.registerForToken(delegate (string token)
                {
                    if (null == token)
                    {
                        // No token came back, so nothing is registered and the notifications
                        // setting goes through silentResetNotificationsEnabledFlagIfMust.
                        Settings.currentSettings.silentResetNotificationsEnabledFlagIfMust(true);
                        return;
                    }
                    Session.sharedSession.registerPushNotificationToken(token, delegate (Session session, Error error) {
                    });
                });
            }
        }
        else
        {
            Session.sharedSession.registerPushNotificationToken("-1", delegate (Session session, Error error) {
            });
        }
    }
}
