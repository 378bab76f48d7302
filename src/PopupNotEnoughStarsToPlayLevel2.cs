/*
 * Loads a new popup on every open call, records it as the shared instance and writes the required
 * star count into its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupNotEnoughStarsToPlayLevel2 : Popup2 {

	public Text m_LabelStarsNeeded;
	
	public static PopupNotEnoughStarsToPlayLevel2 sharedPopup = null;
		
	protected override string metricsTrackerGroup(){
		return "Popup Not Enough Stars To Play Level";
	}

	public static void open(int value){
		
		PopupNotEnoughStarsToPlayLevel2 popup = Helper.loadNativeUIElement("PopupNotEnoughStarsToPlayLevel2").GetComponent<PopupNotEnoughStarsToPlayLevel2>();
		sharedPopup = popup;
		popup.setInfo(value);
	}
	
	public void setInfo(int value){
		m_LabelStarsNeeded.text = ""+value;
	}
	
}
