/*
 * Brick whose visible body is a jelly sprite. It keeps the jelly sprite in step with the shape
 * sprite the base picks, swaps to the plain sprite in preview mode, plays a jelly sound only for
 * balls, and sprays particles in a random splash color on destruction.
 */
using System;
using UnityEngine;

public class JellyBrick : Brick {
    [SerializeField]
    private UnityJellySprite m_jellySprite;

    //==================================================
    public static JellyBrick possibleJellyBrickColliderObj (GameObject gameObject) {
        // Colliders hit in play sit on jelly reference points, not on the brick. The brick is
        // found on the parent of the jelly sprite's transform, and null is returned when the
        // object has no reference point.
        var jellySpriteRefPoint = gameObject.GetComponent<JellySpriteReferencePoint>();
        if (jellySpriteRefPoint) {
            var jellyBrick = jellySpriteRefPoint.ParentJellySprite.transform.parent.gameObject.GetComponent<JellyBrick>();
            return jellyBrick;
        }
        return null;
    }
    //==================================================
    public override void playHitSound(System.Object hiter) {
        if (hiter is Ball) {
            AudioClip clip = PrefabManagerSound.sharedManager.
                                    audioClipForSoundType(PrefabManagerSound.SoundType.JellyHit);
            if (clip) {
                SoundManager.sharedManager.playSound(clip);
            }
        }
    }
    //==================================================
    public override SpriteRenderer showShape() {
        SpriteRenderer sr = base.showShape();
        // Logic for Jelly Sprites
        if (sr && m_jellySprite.m_Sprite != sr.sprite) {
            // The material is rebuilt only when the sprite actually changed, not on every call.
            m_jellySprite.m_Sprite = sr.sprite;
            m_jellySprite.ReInitMaterial();
        }
        return sr;
    }
    //==================================================
    public override bool isInPreviewMode {
        get {
            return m_isInPreviewMode;
        }
        set {
            m_isInPreviewMode = value;
            // In preview the jelly object is hidden and the plain renderer and collider are shown;
            // outside preview the reverse holds.
            m_jellySprite.gameObject.SetActive(!value);
            gameObject.GetComponent<SpriteRenderer>().enabled = value;
            brickCollider.enabled = value;
        }
    }

    protected override void applyBrickDestroyEffect(System.Object damager) {
        ParticleEffect effect = PrefabManager.sharedManager.particleEffects.jellyBrickDie;
        if (effect) {
            effect = effect.onGameObject(this.gameObject, false);
            if (effect) {
                ParticleSystem ps = effect.gameObject.GetComponent<ParticleSystem>();
                Color[] acceptableColors = brickAppereance.deprisSplashColors;
                if (acceptableColors != null && acceptableColors.Length > 0) {
                    // Float Range(-1, n) includes both ends, and truncation plus the clamp gives
                    // the first color extra weight. With n = 3, values in (-1, 1) give index 0,
                    // which is about half the draws, while 3 itself is clamped to 2.
                    var index = (int)UnityEngine.Random.Range(-1f, (float)acceptableColors.Length);
                    ps.startColor = acceptableColors[Mathf.Max(0, Mathf.Min(index, acceptableColors.Length - 1))];
                }
            }
        }
    }
    //==================================================
}
