/*
 * Drives one on-screen tutorial. It slides in from its transition's start point, grows the brief
 * bubble and a cloned marker, steps through briefs on request, then slides out and destroys itself
 * when ended. tutorial and markerTr must be set before showNextBrief or run, since those read the
 * transition path and the marker. The coroutines share one timing table, curve, and keep input
 * locked while they animate. When trackObject is set, Update moves the marker to that object every
 * frame and brief changes leave its position alone.
 */
using UnityEngine;
using System.Collections;

public class TutorialRunner : MonoBehaviour
{
    public delegate void TRANSITION_COMPLETION(TutorialRunner sender);

    [SerializeField]
    Transform m_briefBubbleTr;
    [SerializeField]
    UILabel m_briefLabel;
    Tutorial m_tutorial;
    /// <summary>
    /// -1 before the first brief; showNextBrief raises it and brief indexes m_tutorial.briefs with
    /// it.
    /// </summary>
    int m_briefIndex = -1;
    Transform m_markerTr;
    Vector3 m_markerAditionalOffset = Vector3.zero;
    transition_params_t m_transitionParams;
    /// <summary>
    /// Set while _nextBrief runs. Animated requests during that time still advance the index but
    /// start no second animation.
    /// </summary>
    bool m_switchingBrief;
    bool m_willContinueWithAnotherTutorial;
    GameObject m_trackObject;

    class transition_params_t
    {
        public Vector3 startPos;
        public Vector3 endPos;

        public transition_params_t(Vector3 start, Vector3 end)
        {
            startPos = start;
            endPos = end;
        }
    }

    public Tutorial tutorial
    {
        set
        {
            m_tutorial = value;
            m_transitionParams = obtainTransitionParams();
            // The offset is added to the bubble's existing position rather than assigned.
            m_briefBubbleTr.transform.localPosition = m_briefBubbleTr.transform.localPosition + tutorial.briefsOffset;
            m_briefBubbleTr.transform.localScale = Vector3.zero;
            // Places the runner at the transition's start; MiddleTop, for example, puts it at (0,
            // 1024, -10).
            this.transform.localPosition = m_transitionParams.startPos;
        }
        get { return m_tutorial; }
    }

    public Transform markerTr
    {
        set
        {
            // Clones the given prefab under the same parent and keeps only the clone, which starts
            // at zero scale and is grown by _animate.
            var instance = Instantiate(value.gameObject) as GameObject;

            instance.transform.parent = value.parent;

            instance.transform.localScale = Vector3.zero;
            instance.transform.localPosition = Vector3.zero;
            instance.SetActive(true);

            m_markerTr = instance.transform;
        }
        get { return m_markerTr; }
    }

    public GameObject trackObject {
        set {
            m_trackObject = value;
        }
        get {
            return m_trackObject;
        }
    }

    Tutorial.Brief brief
    {
        set {}
        get {
            // Valid only once showNextBrief has moved the index to 0 or more.
            return m_tutorial.briefs[m_briefIndex];
        }
    }

    public int briefIndex {
        set {}
        get {
            return m_briefIndex;
        }
    }
    public bool willContinueWithAnotherTutorial {
        set { m_willContinueWithAnotherTutorial = value; }
        get { return m_willContinueWithAnotherTutorial; }
    }
    public Vector3 markerAditionalOffset {
        set { m_markerAditionalOffset = value; }
        get {
            return m_markerAditionalOffset;
        }
    }

    Vector3 markerPos {
        set {}
        get {
            // For example, brief position (10, 20, -5) plus offset (0, 5, 0) gives (10, 25, -5).
            return brief.markerPosSafe + markerAditionalOffset;
        }
    }

    public TutorialRunner run()
    {
        // Running makes canBeShown false, so showTutorial won't start this tutorial again until
        // end changes the state.
        m_tutorial.state = Tutorial.State.Running;
        StartCoroutine(_animate(false, null));
        return this;
    }

    /// <summary>
    /// With markAsCompleted false the tutorial returns to Pending and can be shown again. Either
    /// way the runner destroys itself after the exit animation.
    /// </summary>
    public TutorialRunner end(bool markAsCompleted, TRANSITION_COMPLETION completion = null)
    {
        if (markAsCompleted)
        {
            m_tutorial.state = Tutorial.State.Completed;
        }
        else
        {
            m_tutorial.state = Tutorial.State.Pending;
        }
        StartCoroutine(_animate(true, completion));
        return this;
    }

    public bool showNextBrief(bool animated)
    {
        // At the last brief nothing changes and false is returned. With no briefs, -1 equals
        // Length - 1, so the first call already returns false.
        if (m_briefIndex == tutorial.briefs.Length - 1)
        {
            return false;
        }

        ++m_briefIndex;

        if (!animated)
        {
            m_briefLabel.text = brief.messageFormatted;
            if (!m_trackObject) {
                m_markerTr.localPosition = markerPos;
            }
        }
        else if (!m_switchingBrief)
        {
            m_switchingBrief = true;
            StopCoroutine(_nextBrief());
            StartCoroutine(_nextBrief());
        }
        return true;
    }

    /// <summary>
    /// Seconds: the slide runs from 0 to 0.25 and bubble and marker grow from 0.25 to 0.5;
    /// _nextBrief shrinks and regrows over 0.25 each.
    /// </summary>
    static float[] curve = new float[] { 0f, 0.25f, 0.5f };

    Vector3 pos(float x, float y)
    {
        return new Vector3(x, y, -10);
    }

    /// <summary>
    /// Both transitions end at the centre (0, 0, -10) and start 1024 units below or above it; any
    /// other transition gives null.
    /// </summary>
    transition_params_t obtainTransitionParams()
    {
        switch (m_tutorial.tutorialTransition)
        {
            case Tutorial.Transition.MiddleBottom:
                {
                    return new transition_params_t(pos(0, -1024), pos(0, 0));
                }
            case Tutorial.Transition.MiddleTop:
                {
                    return new transition_params_t(pos(0, 1024), pos(0, 0));

                }
        }
        return null;
    }

    IEnumerator _animate(bool inversed, TRANSITION_COMPLETION completion)
    {
        InputManager.sharedManager.lockInput(true);

        // Entering, time counts up from 0 to 0.5; leaving, it counts down from 0.5 to 0, playing
        // the same timeline backwards.
        float time = inversed ? curve[2] : curve[0];

        var markerScale = m_markerTr.localScale;

        while (true)
        {
            {
                // The slide fraction caps at 1 after 0.25 s; time 0.1, for example, moves the
                // runner 0.4 of the way from startPos to endPos.
                transform.localPosition = Vector3.Lerp(
                    m_transitionParams.startPos, m_transitionParams.endPos, Mathf.Min(time, curve[1]) / curve[1]
                );
            }
            if (time >= curve[1])
            {
                // Maps 0.25 to 0.5 onto 0 to 1; time 0.375 gives 0.5.
                var mult = (time - curve[1]) / (curve[2] - curve[1]);
                m_briefBubbleTr.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, mult);
                if (inversed)
                {
                    // Leaving, mult falls, so the marker shrinks to zero from the scale it had
                    // when the exit began. Entering, it grows from the clone's zero scale to the
                    // brief's scale.
                    m_markerTr.localScale = Vector3.Lerp(Vector3.zero, markerScale, mult);
                }
                else
                {
                    m_markerTr.localScale = Vector3.Lerp(markerScale, brief.markerScaleSafe, mult);
                }
            }
            else
            {
                m_briefBubbleTr.localScale = Vector3.zero;
            }

            if (inversed)
            {
                if ((time -= TimeManager.deltaTime) < 0f)
                {
                    break;
                }
            }
            else
            {
                if ((time += TimeManager.deltaTime) > curve[2])
                {
                    break;
                }
            }
            yield return null;
        }

        if (!inversed)
        {
            transform.localPosition = m_transitionParams.endPos;
            m_briefBubbleTr.localScale = Vector3.one;
            // After entering, input stays locked a further 0.25 s multiplied by
            // TimeManager.unityTimeScale.
            yield return new WaitForSeconds(0.25f * TimeManager.unityTimeScale);
            InputManager.sharedManager.lockInput(false);
        }
        else
        {
            m_briefBubbleTr.localScale = Vector3.zero;
            InputManager.sharedManager.lockInput(false);
            if (null != completion)
            {
                // Completion runs before the marker clone and the runner are destroyed.
                completion(this);
            }
            Destroy(markerTr.gameObject);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Shrinks the current bubble and marker over 0.25 s, swaps in the brief at the current index
    /// and moves the marker unless tracking, then grows both back over 0.25 s.
    /// </summary>
    IEnumerator _nextBrief()
    {
        InputManager.sharedManager.lockInput(true);

        var markerScale = m_markerTr.localScale;
        var bubbleScale = m_briefBubbleTr.localScale;

        var time = 0f;

        while (true)
        {
            if (time <= curve[1])
            {
                var mult = time / curve[1];
                m_briefBubbleTr.localScale = Vector3.Lerp(bubbleScale, Vector3.zero, mult);
                m_markerTr.localScale = Vector3.Lerp(markerScale, Vector3.zero, mult);
            }

            if ((time += TimeManager.deltaTime) > curve[1])
            {
                break;
            }
            yield return null;
        }

        // Read after the shrink, so taps that advanced the index during it show the latest brief.
        m_briefLabel.text = brief.messageFormatted;

        m_briefBubbleTr.localScale = Vector3.zero;

        m_markerTr.localScale = Vector3.zero;

        if (!m_trackObject) {
            m_markerTr.localPosition = markerPos;
        }

        time = 0f;

        while (true)
        {
            if (time <= curve[1])
            {
                var mult = time / curve[1];
                m_briefBubbleTr.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, mult);
                m_markerTr.localScale = Vector3.Lerp(Vector3.zero, brief.markerScaleSafe, mult);
            }
            if ((time += TimeManager.deltaTime) > curve[1])
            {
                break;
            }
            yield return null;
        }

        m_briefBubbleTr.localScale = Vector3.one;

        m_markerTr.localScale = brief.markerScaleSafe;

        InputManager.sharedManager.lockInput(false);

        m_switchingBrief = false;
    }

    void Update() {
        if (m_trackObject && m_markerTr) {
            // World position is scaled by 100 and pinned at z -5; world (1.2, -0.5, 3), for
            // example, gives (120, -50, -5).
            var wpos = m_trackObject.transform.position * 100;
            wpos.z = -5;
            m_markerTr.localPosition = wpos;
        }
    }
}
