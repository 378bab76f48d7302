/*
 * A brick that damages back any ball that successfully hits it and explodes with a shake when
 * destroyed.
 */
using UnityEngine;

public class BombBrick : Brick
{
	private bool m_canAffectOtherBricks = false;

	public override bool applyDamage(float damage, object damager)
	{
		bool hitted = base.applyDamage(damage, damager);
		if (hitted && damager != null)
		{
			if (damager is Ball && (Ball)damager)
			{
				(damager as Ball).applyDamage(Mathf.Max(brickUpgradeLevelMeta.bombDamage, brickMeta.upgradeLevels[0].bombDamage));
			}
		}

		return hitted;
	}

	protected override void applyBrickDestroyEffect(object damager)
	{
		ParticleEffect effect = PrefabManager.sharedManager.particleEffects.cartoonExplosion;
		effect.onGameObject(gameObject, false, true);
		SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.BulletExplode, false));
		ExplosionShake.start();
	}

	public bool canAffectOtherBricks
	{
		get
		{
			return m_canAffectOtherBricks;
		}
	}
}
