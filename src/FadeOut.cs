/*
 * Adds a component that waits out a delay, then lowers a sprite's alpha every frame at a set rate
 * and destroys the host object when alpha reaches zero.
 */
using System;
using UnityEngine;

public class FadeOut : MonoBehaviour {
    internal SpriteRenderer spriteRenderer;
    internal float speed;
    internal float life;
    //==============================================================================
    public static void start(GameObject obj, SpriteRenderer sr, float life, float speed) {
        FadeOut fo = obj.AddComponent<FadeOut>();
        fo.spriteRenderer = sr;
        fo.speed = speed;
        fo.life = life;
    }
    //==============================================================================
    private void Update() {
        if (life > 0.0f) {
            life -= TimeManager.unityDeltaTime;
            return;
        }

        Color c = spriteRenderer.color;
        // Alpha drops by deltaTime times speed, so with speed 2 an opaque sprite vanishes in half
        // a second. It is then clamped to 0 before the object is destroyed.
        if ((c.a -= TimeManager.unityDeltaTime * speed) <= 0.0f) {
            c.a = 0.0f;
            UnityEngine.Object.Destroy(gameObject);
        }
        spriteRenderer.color = c;
    }
    //==============================================================================
}
