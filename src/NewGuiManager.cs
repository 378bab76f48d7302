/*
 * Keeps the first instance as the shared one. Each frame, once a fade transition and a tutorial
 * manager exist, this canvas group catches raycasts only while neither a fade nor a tutorial is
 * running.
 */
using UnityEngine;

public class NewGuiManager : MonoBehaviour {

	private static NewGuiManager _instance;

	public static NewGuiManager instance {
		get {
			return _instance;
		}
	}

	public Canvas canvans {
		get {
			return this.transform.parent.GetComponent<Canvas> ();
		}
	}

	CanvasGroup m_canvasGroup;

	void Awake(){
		if (_instance == null) {
			_instance = this;
		}
	}

	void Start(){
		m_canvasGroup = GetComponent<CanvasGroup> ();
	}

	void Update(){
		FadeTransition transition = FadeTransition.sharedTransition;
		TutorialManager tutorialManager = TutorialManager.sharedManager;
		if (transition && tutorialManager) {
			m_canvasGroup.blocksRaycasts = !transition.isRunning && !tutorialManager.isHavingRunningTutorialExt;
		}
	}
}
