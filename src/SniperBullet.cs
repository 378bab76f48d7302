/*
 * Bullet that moves at the velocity given at shoot time and damages a launched ball it touches. It
 * destroys itself on any trigger contact, below y -10, or when the level is gone, over, or
 * selecting balls.
 */
using UnityEngine;

public class SniperBullet : MonoBehaviour {
    private float m_damage;
    private Vector2 m_velocity;

    private void Update() {
        if(transform.localPosition.y < -10) {
            Destroy(gameObject);
            return;
        }
        if(null == Level.currentLevel || Level.currentLevel.isEndOfGame || Level.currentLevel.isSelectingBalls) {
            applyWallShootEffect();
            Destroy(this.gameObject);
            return;
        }
        // Velocity is reapplied every frame, dividing the 100-times scaled speed back to world
        // units, so 1500 becomes 15.
        GetComponent<Rigidbody2D>().velocity = m_velocity / 100.0f;
    }

    public void shoot(Vector2 velocity, float damage) {
        this.m_damage = damage;
        this.m_velocity = velocity;
    }

    private void OnTriggerEnter2D(Collider2D collider) {
        var ball = collider.gameObject.GetComponent<Ball>();
        // Touching a ball that is not launched deals no damage and shows no effect, yet the bullet
        // is still destroyed below.
        if(ball && ball.isLaunched) {
            this.applyBallShootEffect(ball);
            ball.applyDamage(this.m_damage);
        } else if (!ball) {
            this.applyWallShootEffect();
        }
        Destroy(this.gameObject);
    }

    private void applyBallShootEffect(Ball ball) {
        ParticleEffect effect = PrefabManager.sharedManager.particleEffects.sparks;
        if(effect) {
            effect.onGameObject(this.gameObject, false, false);
        }
    }

    private void applyWallShootEffect() {
        ParticleEffect effect = PrefabManager.sharedManager.particleEffects.sparks;
        if(effect) {
            effect.onGameObject(this.gameObject, false, false);
        }
    }
}
