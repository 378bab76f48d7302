/*
 * A star or trophy slot whose Image sprite switches between empty and filled art. The static
 * coroutine starsGainEffect reveals up to three slots in order. For each earned slot it plays a
 * numbered star sound and a particle effect, waits, and then marks the slot filled. After the
 * loop, the Wow sound plays whatever the count.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StarPoint2:MonoBehaviour {
    #region Methods

    public static IEnumerator starsGainEffect(StarPoint2[] stars, int count, bool trophyMode = false) {
        // The coroutine waits 0.125 s before the first star, then 0.125 s between each star's
        // particle and its fill. Example: count 2 fills slots 0 and 1 and stops at slot 2. A count
        // above 3 still stops at three. stars must hold at least min(count, 3) entries.
        yield return new WaitForSeconds(0.125f);

        for (int i = 0; i < 3; ++i) {
            if (count > i) {
                // The sound type is offset from Star1 by the slot index, so slots 0, 1 and 2 play
                // Star1, Star1+1 and Star1+2.
                SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType((PrefabManagerSound.SoundType)(PrefabManagerSound.SoundType.Star1 + i)));
                stars[i].playParticleAnimation(trophyMode);
                yield return new WaitForSeconds(0.125f);

                stars[i].filled = true;
            }
            else {
                break;
            }
        }

        SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.Wow, true));
    }

    #endregion

    #region Fields

    [SerializeField]
    private Sprite m_emptySprite;

    [SerializeField]
    private Sprite m_filledSprite;

    [SerializeField]
    private Sprite m_emptyTrophySprite;

    [SerializeField]
    private Sprite m_filledTrophySprite;

    /// <summary>
    /// Chooses the sprite pair: star sprites when true, trophy sprites when false. This is separate
    /// from the trophyMode particle choice.
    /// </summary>
    [SerializeField]
    private bool m_isStar = true;

    private bool m_filled = false;

    #endregion

    #region Methods

    void Start() {
    }

    void Update() {
    }

    #endregion

    #region Properties
    public bool filled {
        get { return m_filled; }
        set {
            m_filled = value;
            if (m_isStar) {
                // Needs an Image on the same object. The sprite is reassigned on every set, even
                // when the value is unchanged.
                gameObject.GetComponent<Image>().sprite = m_filled ? m_filledSprite : m_emptySprite;
            }
            else {
                gameObject.GetComponent<Image>().sprite = m_filled ? m_filledTrophySprite : m_emptyTrophySprite;
            }
        }
    }

    public void playParticleAnimation(bool trophyMode = false) {
        // trophyMode picks the trophy particle effect, otherwise the star effect, and attaches it
        // to this slot's object.
        ParticleEffect particle = trophyMode ? PrefabManager.sharedManager.particleEffects.trophys : PrefabManager.sharedManager.particleEffects.stars;
        particle.onGameObject(gameObject);
    }

    public bool isStar {
        get { return m_isStar; }
        set { m_isStar = value; }
    }
    #endregion
}
