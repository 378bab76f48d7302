/*
 * A star slot in a rating display that shows a filled or empty sprite. The starsGainEffect
 * coroutine fills stars in order, up to three. Each star gets its own sound and particle burst,
 * 0.125 seconds apart, and a closing sound plays at the end.
 */
using UnityEngine;
using System.Collections;

// StarPoint

public class StarPoint : MonoBehaviour
{
	[SerializeField]
	private Sprite m_emptySprite;
	
	[SerializeField]
	private Sprite m_filledSprite;
	
	private bool m_filled;

	public StarPoint() : base() {}

	public static IEnumerator starsGainEffect(StarPoint[] stars, int count, bool trophyMode = false) {
		const float kInterPointDelay = 0.125f;
		yield return new WaitForSeconds(kInterPointDelay);
		
		// Fills at most three stars in order and stops at the first index not below count. For
		// example, count 2 fills stars 0 and 1, then plays the closing sound about 0.375 seconds
		// after the start. The array needs as many entries as stars filled.
		for (int i = 0; i < 3; ++i) {
			if (count > i) {
				SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(
					PrefabManagerSound.SoundType.Star1 + i));
				stars[i].playParticleAnimation(trophyMode);
				yield return new WaitForSeconds(kInterPointDelay);
				// The sprite changes only after the delay, once the star's particles have started.
				stars[i].filled = true;
			} else {
				break;
			}
		}
		SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(
			PrefabManagerSound.SoundType.Wow, true));
	}

	private void Start() {}
	private void Update() {}

	public bool filled {
		get { return m_filled; }
		set {
			m_filled = value;
			gameObject.GetComponent<SpriteRenderer>().sprite = m_filled ? m_filledSprite : m_emptySprite;
		}
	}

	public void playParticleAnimation(bool trophyMode = false) {
		// Trophy mode shows the trophy particles instead of the star particles.
		ParticleEffect particleEffect = trophyMode ? PrefabManager.sharedManager.particleEffects.trophys : PrefabManager.sharedManager.particleEffects.stars;
		particleEffect.onGameObject(gameObject, true, false);
	}
}
