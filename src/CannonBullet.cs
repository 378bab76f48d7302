/*
 * Bullet fired by a Cannon: shoot sets its damage, velocity and tint, Update pushes it with a
 * force every frame, and any trigger contact ends it. A launched ball that is hit takes the damage
 * and gets an explosion. A contact with anything other than a ball, or the level ending or
 * switching to ball selection, plays the wall explosion instead. A bullet that falls below local y
 * -10 is removed without any effect.
 */
using UnityEngine;

public class CannonBullet : MonoBehaviour
{
	float m_damage = 0;
	Vector2 m_velocity;

	//
	// MARK: - Initialize -
	//

    public void shoot (Vector2 velocity, float damage, Color bulletColor)
    {
        m_damage = damage;
        m_velocity = velocity;
        gameObject.GetComponent<SpriteRenderer>().color = bulletColor;
    }

    void Update()
    {
        if (transform.localPosition.y < -10){

            Destroy(gameObject);

        }else if ((!Level.currentLevel || Level.currentLevel.isEndOfGame || Level.currentLevel.isSelectingBalls)){

			applyWallShootEffect();
            Destroy(gameObject);

        }else{

            //Move the Cannon Bullet
            gameObject.GetComponent<Rigidbody2D>().AddForce(m_velocity/100);
        }
    }

	void OnTriggerEnter2D (Collider2D collider)
    {
        var ball = collider.gameObject.GetComponent<Ball>();
        if (ball != null && ball.isLaunched) {

            applyBallShootEffect(ball);
            ball.applyDamage(m_damage);
            
		} else if (ball == null) {
			
			applyWallShootEffect();
		}

        // Destroyed after any trigger contact, including an unlaunched ball, which gets neither
        // damage nor an effect.
        Destroy(gameObject);
    }

	private void applyBallShootEffect(Ball ball) {
		
		var prefabParticleEffect = PrefabManager.sharedManager.particleEffects.cartoonExplosion;
		if (prefabParticleEffect) {
            prefabParticleEffect.onGameObject(gameObject, false, false);

			ExplosionShake.start();
		}

        SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.BulletExplode));
	}

    private void applyWallShootEffect() {
		
		var prefabParticleEffect = PrefabManager.sharedManager.particleEffects.cartoonExplosion;
		if (prefabParticleEffect) {
			prefabParticleEffect.onGameObject(gameObject, false, false);
			ExplosionShake.start();
		}
		
		SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.BulletExplode));
	}


}
