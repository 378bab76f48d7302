/*
 * A ball that explodes on each brick hit, damaging neighbouring bricks within the level's damage
 * radius. After a number of hits equal to its upgrade index, it destroys itself.
 */
using UnityEngine;

public class BombBall : Ball
{
	private int m_explosionsNum;

	public override BallUpgradeLevelMeta ballUpgradeLevelMeta
	{
		get
		{
			return base.ballUpgradeLevelMeta;
		}
		set
		{
			base.ballUpgradeLevelMeta = value;
			m_explosionsNum = value.index;
		}
	}

	protected override void eventsOnHitBrick(Brick brick)
	{
		// With index 3, the first two hits explode and survive, and the third kills the ball by
		// dealing damage one above its health. An index of 0 or 1 kills it on the first hit.
		if ((m_explosionsNum -= 1) <= 0)
		{
			affectNeighborBricks(brick);
			applyDamage(m_health + 1f);
		}
		else
		{
			affectNeighborBricks(brick);
			applyBallDieEffect();
		}
		ExplosionShake.start();
	}

	public override void eventsOnCatchedByBrick(Brick brick)
	{
		eventsOnHitBrick(brick);
	}

	private void affectNeighborBricks(Brick keyBrick)
	{
		Brick.foreachNeighborBrick(Level.currentLevel.bricks, keyBrick, ballUpgradeLevelMeta.damageRadius, delegate(Brick neighbor, float dist)
		{
			// Falls off with distance: damage 10 at distance 2 gives 2.5.
			float currDamage = 0.5f * (ballUpgradeLevelMeta.damage / dist);
			neighbor.applyDamage(currDamage, this);
		});
	}
}
