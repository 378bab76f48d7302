/*
 * Static helpers that price an IUpgradable in silver, with gold covering any shortfall, and commit
 * a purchase.
 */
using UnityEngine;

public class UpgradableHelper {
    public static bool hasEnoughSilver(IUpgradable upgradable) {
        bool hasEnoughSilver = Session.sharedSession.userStatus.silver >= upgradable.cost;
        return hasEnoughSilver;
    }

    public static float goldDifference(IUpgradable upgradable) {
        if (hasEnoughSilver(upgradable)) {
            return 0;
        }

        // The silver shortfall is divided by gold2Silver and passed through Helper.roundUp.
        // Example: cost 250, silver 100 and a rate of 100 give 1.5 before rounding.
        float result = Helper.roundUp(Mathf.Max(0, upgradable.cost - Session.sharedSession.userStatus.silver) / Session.sharedSession.globalSettings.gold2Silver);
        return result;
    }

    public static bool hasEnoughSilverOrGold(IUpgradable upgradable) {
        bool hasEnough = Session.sharedSession.userStatus.gold >= goldDifference(upgradable);
        return hasEnough;
    }

    public static void upgrade(IUpgradable upgradable, float spentGold) {
        // Charges the full cost in silver plus the given gold, then advances the upgradable and
        // marks the save game dirty. The cost must be read before upgrade(), because advancing the
        // level changes it.
        UserStatusMeta userStatus = new UserStatusMeta();            
        userStatus.gold = -spentGold;
        userStatus.silver = -upgradable.cost;
        Session.sharedSession.commitUserStatusMeta(userStatus);
        upgradable.upgrade();
        Session.sharedSession.saveGame.isDirty = true;
    }
}
