/*
 * Core variant of Brick that stays in the scene when destroyed and uses its own hit sound, damage
 * effect and death effect. It can also play a timed chain of explosions. startRandomExplosion runs
 * eight effects 0.125 s apart on a coroutine and then calls the completion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoreBrick : Brick {
	
	//
	// Mark - Delegate
	//
	public delegate void EXPLOSION_COMPLETION();

	
	public override bool erasesOnDestroy {
		get {
			// Keeps the object after destruction, because applyDamage only erases it when this is
			// true; the brick is still marked destroyed.
			return false;
		}
	}
	
	public override void playHitSound(System.Object hiter) {
		if (hiter as Ball) {
			var audioClip = PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.CoreHit);
			
			if (audioClip) {
				SoundManager.sharedManager.playSound(audioClip);		
			}
		}
	}
	
	protected override void applyBrickDestroyEffect(System.Object damager) {
	
		var prefabParticleEffect = PrefabManager.sharedManager.particleEffects.coreDie;
		if (prefabParticleEffect) {
			prefabParticleEffect.onGameObject(gameObject);
		}
        
        var audioClip = PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.BulletExplode);
        if (audioClip) {
            SoundManager.sharedManager.playSound(audioClip);		
        }
	}
	
	protected override void applyBrickDamageEffect(System.Object damager) {
		
		if (damager as Ball) {
			
			// Ball hits always use the wood hit effect, whatever the appearance.
			var prefabParticleEffect = (ParticleEffect)PrefabManager.sharedManager.particleEffects.ballHitWoodEffect;
			if (prefabParticleEffect) {
				var ball = (Ball)damager;
				prefabParticleEffect.onGameObject(ball.gameObject);
			}
		}
	}
	
	public void startRandomExplosion(EXPLOSION_COMPLETION completion) {
        // The coroutine runs on this component; if the component is disabled or destroyed first,
        // the sequence stops and the completion is never called.
        StartCoroutine(_randomExplosionCoroutine(completion));
	}
	
	IEnumerator _randomExplosionCoroutine(EXPLOSION_COMPLETION completion) {

        float randTime = 0.125f;
        float randomExpNr = 8;
        // Needs at least three core pre-explosion prefabs.
        ParticleEffect[] prefabs = new ParticleEffect[] { 
                                                PrefabManager.sharedManager.particleEffects.corePreExplosions[0],
                                                PrefabManager.sharedManager.particleEffects.corePreExplosions[1],
                                                PrefabManager.sharedManager.particleEffects.corePreExplosions[2],
                                                PrefabManager.sharedManager.particleEffects.cartoonExplosion};
        
        for (int i = 0; i < randomExpNr; ++i) {
            
            // Cycles through pre-explosions 0, 1 and 2 and then the cartoon explosion, twice over
            // the eight steps.
            ParticleEffect fxPrefab = prefabs[i%prefabs.Length];
            
            ParticleEffect fx = fxPrefab.onGameObject(gameObject);

            // Each effect is offset at random by up to 0.75 sideways and by 0 to 1.75 upward.
            fx.transform.localPosition += new Vector3(UnityEngine.Random.Range(-0.75f, 0.75f), UnityEngine.Random.Range(0, 1.75f), 0);
            
			Helper.setGameObjectLayer(fx.gameObject, "Camera Depth 1", true);
            
            ExplosionShake.start();
            
            SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.BulletExplode));
            
            yield return new WaitForSeconds(randTime);
        }
        
        // Completing explosions
        if(completion != null) {
		    // Called after the last wait, about one second after the start (8 × 0.125 s).
		    completion();
        }
        
		
		yield break;
	}
}
