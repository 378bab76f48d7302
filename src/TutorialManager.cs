/*
 * Holds the configured tutorials and runner prefabs and starts a tutorial on request. showTutorial
 * finds the Tutorial by type and picks the runner prefab whose transition matches. It instantiates
 * that prefab under m_tutorialParentTr, hands it the tutorial, marker and offset, and hooks the
 * shared tap button so each tap advances the runner's briefs. When the briefs run out, the
 * background is hidden unless the runner is set to continue with another tutorial, and the
 * caller's tap listener receives the runner. A retain count also keeps isHavingRunningTutorialExt
 * true while above zero.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    public delegate void TUTORIAL_TAP_LISTENER(TutorialRunner sender);

    /// <summary>
    /// Claimed by the first instance to wake; any later instance destroys its GameObject.
    /// </summary>
    public static TutorialManager sharedManager = null;

    [SerializeField]
    GameObject m_tutorialBg;
    [SerializeField]
    Transform m_tutorialParentTr;
    [SerializeField]
    Transform m_tutorialMarkerTrPrefab;
    [SerializeField]
    TutorialManager.TutorialRunnerPrefab[] m_tutorialRunnerPrefabs = new TutorialManager.TutorialRunnerPrefab[0];
    [SerializeField]
    Tutorial[] m_tutorials = new Tutorial[0];
    [SerializeField]
    UIButton m_tutorialTapButton;

    /// <summary>
    /// Raised by cascadeRetain and lowered by cascadeRelease, never below zero.
    /// </summary>
    int m_cascadeRetainCount;

    Analytics.MetricsTracker m_metricsTracker = new Analytics.MetricsTracker("Tutorial");

    /// <summary>
    /// Pairs a transition style with the runner prefab used for it; the first entry with a matching
    /// transition wins.
    /// </summary>
    [System.Serializable]
    class TutorialRunnerPrefab
    {
        [SerializeField]
        public TutorialRunner tutorialRunner;
        [SerializeField]
        public Tutorial.Transition tutorialTransition;
    }

    void Awake()
    {
        if (null != sharedManager && this != sharedManager)
        {
            Debug.LogError("Multiple TutorialManager instance detected on " + gameObject.name + ", gameObject will be destroyed");
            Destroy(gameObject);
            return;
        }

        if (null == sharedManager)
        {
            sharedManager = this;
        }
    }

    // Use this for initialization
    void Start()
    {
        // The marker prefab stays inactive in the scene, and each runner clones it and switches
        // the clone on in TutorialRunner.markerTr.
        m_tutorialMarkerTrPrefab.gameObject.SetActive(false);
        setActive(false);
    }

    void trackTutorialShown(Tutorial.Type type) {
        m_metricsTracker.trackEventWithParam("shown", type.ToString());
    }

    /// <summary>
    /// Only the background follows the flag; the parent is switched on either way, so
    /// setActive(false) hides just the background.
    /// </summary>
    void setActive(bool flag)
    {
        m_tutorialBg.SetActive(flag);
        m_tutorialParentTr.gameObject.SetActive(true);
    }

    /// <summary>
    /// Linear search: with duplicate types the first entry in m_tutorials wins, and an unknown type
    /// gives null.
    /// </summary>
    public Tutorial findTutorialWithType(Tutorial.Type type)
    {
        foreach (var tutorial in m_tutorials)
        {
            if (type == tutorial.tutorialType)
            {
                return tutorial;
            }
        }
        return null;
    }

    TutorialManager.TutorialRunnerPrefab findTutorialRunnerPrefabForTutorial(Tutorial tutorial)
    {
        foreach (var tutorialRunnerPrefab in m_tutorialRunnerPrefabs)
        {
            if (tutorialRunnerPrefab.tutorialTransition == tutorial.tutorialTransition)
            {
                return tutorialRunnerPrefab;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null when the type is unknown, is Running or Completed, or has no runner prefab for
    /// its transition; otherwise it returns the started runner.
    /// </summary>
    public TutorialRunner showTutorial(
        Tutorial.Type type,
        TutorialManager.TUTORIAL_TAP_LISTENER tapListener,
        TutorialManager.TUTORIAL_TAP_LISTENER showNextBriefListener = null,
        Vector3 markerOffset = default(Vector3)
    )
    {
        var tutorial = findTutorialWithType(type);
        if (null != tutorial && tutorial.canBeShown())
        {
            var tutorialRunnerPrefab = findTutorialRunnerPrefabForTutorial(tutorial);
            if (null == tutorialRunnerPrefab)
            {
                return null;
            }

            trackTutorialShown(type);

            GameObject tutorialRunnerGo = Instantiate(tutorialRunnerPrefab.tutorialRunner.gameObject) as GameObject;
            tutorialRunnerGo.transform.parent = m_tutorialParentTr;
            tutorialRunnerGo.transform.localScale = Vector3.one;
            Helper.setGameObjectLayer(tutorialRunnerGo, "Camera Depth 3 Tutorial", true);
            var tutorialRunner = tutorialRunnerGo.GetComponent<TutorialRunner>();

            tutorialRunner.tutorial = tutorial;
            tutorialRunner.markerTr = m_tutorialMarkerTrPrefab;
            tutorialRunner.markerAditionalOffset = markerOffset;
            // The first brief is applied without animation before run, moving briefIndex from -1
            // to 0 so the label and marker are set while the runner slides in.
            tutorialRunner.showNextBrief(false);
            setActive(true);
            // Assigning replaces any earlier trigger on the shared button, so only the latest
            // runner receives taps.
            m_tutorialTapButton.trigger = (sender) =>
            {

                // True means another brief was queued; false means the last brief was already
                // showing.
                if (tutorialRunner.showNextBrief(true))
                {
                    if (null != showNextBriefListener)
                    {
                        showNextBriefListener(tutorialRunner);
                    }
                }
                else
                {
                    // The runner is not ended here; this branch only handles the background and
                    // the listener.
                    if (!tutorialRunner.willContinueWithAnotherTutorial)
                    {
                        setActive(false);
                    }
                    if (null != tapListener)
                    {
                        tapListener(tutorialRunner);
                    }
                }
            };


            return tutorialRunner.run();
        }
        return null;
    }

    /// <summary>
    /// True while any tutorial reads Running; each read of state may also load that tutorial from
    /// PlayerPrefs.
    /// </summary>
    public bool isHavingRunningTutorial
    {
        get
        {
            foreach (var tutorial in m_tutorials)
            {
                if (Tutorial.State.Running == tutorial.state)
                {
                    return true;
                }
            }
            return false;
        }

        set { }
    }

    public bool isHavingRunningTutorialExt
    {
        get
        {
            // Broader check: also true while the background is visible or the retain count is
            // positive.
            return m_tutorialBg.activeSelf || isHavingRunningTutorial || m_cascadeRetainCount > 0;
        }

        set { }
    }

    /// <summary>
    /// Only the first tutorial of that type is checked, and an unknown type reports false.
    /// </summary>
    public bool isTutorialCompleted(Tutorial.Type type)
    {
        foreach (var tutorial in m_tutorials)
        {
            if (type == tutorial.tutorialType)
            {
                return Tutorial.State.Completed == tutorial.state;
            }
        }
        return false;
    }

    public void resetAllTutorials()
    {
        foreach (var tutorial in m_tutorials)
        {
            tutorial.reset();
        }
    }

    /// <summary>
    /// Each change to Completed is saved, so these stay completed across restarts; the setter skips
    /// any already Completed in memory.
    /// </summary>
    public void endAllTutorials()
    {
        foreach (var tutorial in m_tutorials)
        {
            tutorial.state = Tutorial.State.Completed;
        }
    }

    public void cascadeRetain()
    {
        ++m_cascadeRetainCount;
    }

    public void cascadeRelease()
    {
        // Extra releases clamp at zero, so retaining once and releasing twice leaves 0, not -1.
        if (--m_cascadeRetainCount < 0)
        {
            m_cascadeRetainCount = 0;
        }
    }
}
