/*
 * A single-instance popup whose watch button asks AdManager for a rewarded video under the
 * "aob_rewardGems" placement.
 */
using UnityEngine;
using UnityEngine.UI;

using Ad;

public class PopupFreeGems2 : Popup2 
{
	public static	PopupFreeGems2 sharedPopup = null;

	[SerializeField]
    private Button watchButton;
	
	public static PopupFreeGems2 openSharedPopup()
	{
		if (null == sharedPopup)
		{
			var newSharedPopup = Helper.loadNativeUIElement("PopupFreeGems2").GetComponent<PopupFreeGems2>();
			
			sharedPopup = newSharedPopup;
		}

		return sharedPopup;
	}
	
	protected override void init()
	{
		base.init();
        
        // The button is optional; without it the popup has no action.
        if (watchButton != null)
        {
            watchButton.onClick.AddListener(onWatchButton);
        }
	}

    private void onWatchButton()
    {
        AdManager.sharedManager.showRewardVideo("aob_rewardGems");
    }

	protected override void destroy()
	{
		// The static reference is cleared only when it points here, so the next open loads a new
		// instance.
		if(this == sharedPopup)
		{
			sharedPopup = null;
		}
		
		base.destroy();
	}
}
