/*
 * Brick variant that carries a Cannon and keeps it in step with the brick. Shape updates, preview
 * mode and the upgrade level's cannon speed, frequency and damage are passed on to the cannon, and
 * the UI copy adds the cannon image.
 */
using UnityEngine;
using UnityEngine.UI;

public class CannonBrick : Brick {

    [SerializeField] private Cannon m_cannon = null;

	
	//
	// MARK: - Overridables -
	//
	
	public override SpriteRenderer showShape() {
		SpriteRenderer sprite = base.showShape();
        m_cannon.showShape(brickAppereance);
		return sprite;
	}
	
	public override bool isInPreviewMode {
		set {
			base.isInPreviewMode = value;
			m_cannon.previewMode = value;
		}
		get {
			return base.isInPreviewMode;
		}
	}
	
	public override BrickUpgradeLevelMeta brickUpgradeLevelMeta {
		set {
			base.brickUpgradeLevelMeta = value;
			// The base setter runs first so health is reset; the values then pass through the
			// cannon's setters and their defaults.
			m_cannon.shootSpeed = brickUpgradeLevelMeta.cannonBulletSpeed;
			m_cannon.frequency = brickUpgradeLevelMeta.cannonFreq;
			m_cannon.damage = brickUpgradeLevelMeta.cannonDamage;
		}
		get {
			return base.brickUpgradeLevelMeta;
		}
	}
	
	public override GameObject uiObject {
		set {
		}
		get {
			GameObject resultGO = base.uiObject;
			
			// Duplicate Shape
			var srcSprite = m_cannon.shapeSpriteRenderer.sprite;
			
			var destObj = new GameObject(m_cannon.name);
			Image destImage = destObj.AddComponent<Image>();
			destImage.sprite = srcSprite;
			
			// The cannon image sits at a fixed pixel offset from the brick's scaled position.
			destImage.rectTransform.localPosition = transform.localPosition*100 + new Vector3(5.45f, 45.78f, 0);

			// Fit to our parent brick size
			if(transform.parent) {
				// Scale is divided by the parent's x scale, or by 0.8 when there is no parent.
				destImage.rectTransform.localScale = transform.localScale/transform.parent.localScale.x;
			}
			else {
				destImage.rectTransform.localScale = transform.localScale/0.8f;
			}
			destImage.SetNativeSize();
			
			// Attached under the brick's UI object while keeping its world position, so the caller
			// gets one combined object.
			destObj.transform.SetParent(resultGO.transform, true);
			return resultGO;
		}
	}
}
