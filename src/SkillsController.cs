/*
 * A touch area over the brick field that casts skills. Shooter and SafetyWire are paid for and
 * created as soon as they are chosen. Any other type is stored with its cost and cast on the next
 * tap, on the brick closest to the tap and its neighbours within the upgrade's radius. The skill's
 * prefab, its meta data and the saved upgrade level are looked up together before anything is
 * created.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class SkillsController : HybridInput
{
	private Level m_level;
	
	private bool m_didTouchStart;
	private Vector2 m_didTouchStartPos = Vector2.zero;
	
	private Skill.Type m_skillTypeToExecute = Skill.Type.None;
	private float m_skillCostToExecute;

	public SkillsController() : base() {}

	/// <summary>
	/// Sizes the collider to the bounding box of all brick positions, padded by 2 on each axis. For
	/// example, bricks at x from -4 to 4 and y from 2 to 10 give size (10, 10) and offset y 6. The
	/// x offset is fixed at 0.
	/// </summary>
	protected override void init() {
		base.init();
		
		float leftMost = float.MaxValue;
		float rightMost = float.MinValue;
		float topMost = float.MinValue;
		float bottomMost = float.MaxValue;
		Brick[,] bricks = m_level.bricks;
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) {
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) {
				Brick brick = bricks[i, j];
				if (null != brick) {
					Vector3 brickPos = brick.transform.localPosition;
					if (leftMost > brickPos.x) {
						leftMost = brickPos.x;
					}
					if (topMost < brickPos.y) {
						topMost = brickPos.y;
					}
					if (rightMost < brickPos.x) {
						rightMost = brickPos.x;
					}
					if (bottomMost > brickPos.y) {
						bottomMost = brickPos.y;
					}
				}
			}
		}
		BoxCollider2D collider = gameObject.GetComponent<BoxCollider2D>();
		collider.size = new Vector2(rightMost - leftMost + 2, topMost - bottomMost + 2);
		collider.offset = new Vector2(0.0f, bottomMost + (topMost - bottomMost) * 0.5f);

		isFocusable = false;
		isReceivingTouchMoveOnLosedFocus = false;
	}
	
	public override void onTouchBegan(Vector2 pos) {
		m_didTouchStart = true;
		m_didTouchStartPos = pos;
	}

	public override void onTouchStay(Vector2 pos) {
		// Records a start position when no begin was seen, so a touch first reported as staying
		// can still end as a tap.
		if (!m_didTouchStart) {
			m_didTouchStart = true;
			m_didTouchStartPos = pos;
		}
	}

	public override void onTouchMoved(Vector2 pos) {
	}

	public override void onTouchMovedNoFocus(Vector2 pos) {
	}

	public override void onTouchEnded(Vector2 pos) {
		if (m_didTouchStart) {
			m_didTouchStart = false;
			// A tap must end less than 5 units from where it started; a move of (3, 4) is exactly
			// 5 and is ignored.
			if ((pos - m_didTouchStartPos).sqrMagnitude < 25.0f) {
				applyAffectingBricksSkill(pos);
			}
		}
	}

	public override void onTouchCancelled() {
		// A cancelled touch drops the pending tap but keeps the chosen skill.
		m_didTouchStart = false;
	}

	public Level level {
		get { return m_level; }
		set { m_level = value; }
	}
	
	/// <summary>
	/// Choosing a targeting skill replaces any earlier choice and costs nothing until a tap casts
	/// it.
	/// </summary>
	public void setSkillTypeToExecute(Skill.Type skillType, float powerCost) {
		switch (skillType) {
		case Skill.Type.SafetyWire: {
			if (SafetyWireSkill.currentInstance) {
				return;
			}
		} break;
		case Skill.Type.Shooter: {
			if (ShooterSkill.currentInstance) {
				return;
			}
		} break;
		// Freeze, Target and any other type are stored here and leave the method without paying.
		default: {
			m_skillTypeToExecute = skillType;
			m_skillCostToExecute = powerCost;
		} return;
		}

		// Shooter and SafetyWire reach this point only when none exists. The cost is charged
		// first, and the skill is created only if the payment succeeds.
		if (Level.currentLevel.executeSkillWithCost(powerCost)) {
			applyNonTargetingBricksSkill(skillType);
		}
	}

	/// <summary>
	/// Returns true whenever a resource with a prefab exists, even when no SkillMeta matches; both
	/// meta outputs are then null.
	/// </summary>
	private bool findSkillData(Skill.Type skillType, out PrefabManager.SkillResource skillResource,
						       out SkillMeta skillMeta, out SkillUpgradeLevelMeta skillUpgradeLevelMeta) {
		skillResource = PrefabManager.sharedManager.skillResourceForSkillType(skillType);
		skillMeta = null;
		skillUpgradeLevelMeta = null;
		if (skillResource != null && null != skillResource.skillPrefab) {
			skillMeta = Session.sharedSession.skillMetaWithSkillId(skillResource.skillMetaId);
			if (skillMeta != null) {
				SaveGame.skill_t saveSkill = Session.sharedSession.saveGame.skillData(skillMeta.id);
				// Picks the saved upgrade level, clamped to the last one: a saved index of 5 with
				// three levels gives 2, and no save data gives 0.
				skillUpgradeLevelMeta = skillMeta.upgradeLevels[saveSkill != null ?
					Mathf.Min(skillMeta.upgradeLevels.Length - 1, saveSkill.upgradeLevelIndex) : 0];
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Meta data is assigned before addToHierarchy and before Unity runs Start, so init can read
	/// it.
	/// </summary>
	private Skill instantiateSkill(PrefabManager.SkillResource skillResource, SkillMeta skillMeta, SkillUpgradeLevelMeta skillUpgradeLevelMeta) {
		if (null != skillResource.skillPrefab) {
			GameObject skillObj = (GameObject)Instantiate(skillResource.skillPrefab);
			Helper.setGameObjectLayer(skillObj, "Level");

			Skill skill = skillObj.GetComponent<Skill>();
			skill.skillMeta = skillMeta;
			skill.skillUpgradeLevelMeta = skillUpgradeLevelMeta;
			skill.addToHierarchy(gameObject.transform);
			return skill;
		}
		return null;
	}
	
	private void applyNonTargetingBricksSkill(Skill.Type skillType) {
		PrefabManager.SkillResource skillResource;
		SkillMeta skillMeta;
		SkillUpgradeLevelMeta skillUpgradeLevelMeta;
		if (findSkillData(skillType, out skillResource, out skillMeta, out skillUpgradeLevelMeta)) {
			instantiateSkill(skillResource, skillMeta, skillUpgradeLevelMeta);
		}
	}

	/// <summary>
	/// Compares squared distances from brick local positions to the touch; on a tie, the brick
	/// found first wins.
	/// </summary>
	private Brick closestBrickForPos(Vector2 pos) {
		float bestDist = float.MaxValue;
		Brick closestBrick = null;
		Brick[,] bricks = m_level.bricks;
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) {
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) {
				Brick brick = bricks[i, j];
				if (null != brick) {
					float dist = ((Vector2)brick.transform.localPosition - pos).sqrMagnitude;
					if (dist < bestDist) {
						bestDist = dist;
						closestBrick = brick;
					}
				}
			}
		}
		return closestBrick;
	}

	/// <summary>
	/// Only a missing brick is rejected.
	/// </summary>
	private bool isSupportedSkillOnBrick(Brick brick, Skill.Type skillType) {
		if (!brick) {
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Returns -1 for an unsupported brick, 0 once skill data is found (whether or not the cast was
	/// paid), and 1 when there is no pending skill, no brick or no skill data.
	/// </summary>
	private int applyAffectingBricksSkill(Vector2 pos) {
		if (m_skillTypeToExecute != Skill.Type.None) {
			Brick brickForPos = closestBrickForPos(pos);
			if (null != brickForPos) {
				if (!isSupportedSkillOnBrick(brickForPos, m_skillTypeToExecute)) {
					return -1;
				}
				
				PrefabManager.SkillResource skillResource;
				SkillMeta skillMeta;
				SkillUpgradeLevelMeta skillUpgradeLevelMeta;
				if (findSkillData(m_skillTypeToExecute, out skillResource, out skillMeta, out skillUpgradeLevelMeta)) {
				
					System.Collections.Generic.List <AffectingBricksSkill.target_coord_t> targetBricksCoords = new System.Collections.Generic.List<AffectingBricksSkill.target_coord_t>();
					// Gathers neighbours within the upgrade's sizeRadius; the distance passed to
					// the callback is not used.
					Brick.foreachNeighborBrick(m_level.bricks, brickForPos, skillUpgradeLevelMeta.sizeRadius, (Brick neighbor, float dist) => {
						if (isSupportedSkillOnBrick(neighbor, m_skillTypeToExecute)) {
							targetBricksCoords.Add(new AffectingBricksSkill.target_coord_t(neighbor.x, neighbor.y));
						}
					});
					targetBricksCoords.Insert(0, new AffectingBricksSkill.target_coord_t(brickForPos.x, brickForPos.y)); // ensure first is center brick
					// Payment happens only here. If it fails, the choice is kept, so the next tap
					// tries again.
					if (targetBricksCoords.Count > 0 && Level.currentLevel.executeSkillWithCost(m_skillCostToExecute)) {
						// The prefab must carry an AffectingBricksSkill for this cast.
						// targetCoords is filled in the same frame, before the skill's Start reads
						// it.
						AffectingBricksSkill skill = (AffectingBricksSkill)instantiateSkill(skillResource, skillMeta, skillUpgradeLevelMeta);
						skill.targetCoords = targetBricksCoords.ToArray();
						// The paid cast spends the choice; the next cast needs the skill chosen again.
						m_skillTypeToExecute = Skill.Type.None;
					}
					return 0;
				}
			}
		}
		return 1;
	}
}
