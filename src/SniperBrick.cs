/*
 * Brick that hosts a Sniper turret. It forwards shape, preview mode and upgrade stats to the
 * turret, passes ball lists on for targeting, and adds the turret sprite to the brick's UI copy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SniperBrick : Brick {
    [SerializeField] private Sniper m_sniper;

    // ==================================================

    public override SpriteRenderer showShape() {
        SpriteRenderer sr = base.showShape();
        m_sniper.showShape(this.brickAppereance);
        return sr;
    }

    // ==================================================

    public override bool isInPreviewMode {
        get {
            return base.isInPreviewMode;
        }
        set {
            base.isInPreviewMode = value;
            this.m_sniper.previewMode = value;
        }
    }

    public override BrickUpgradeLevelMeta brickUpgradeLevelMeta {
        get {
            return base.brickUpgradeLevelMeta;
        }
        set {
            base.brickUpgradeLevelMeta = value;
            // Meta values go through the Sniper setters, which scale speed by 100 and swap
            // non-positive values for defaults.
            m_sniper.shootSpeed = value.sniperBulletSpeed;
            m_sniper.frequency = value.sniperFreq;
            m_sniper.damage = value.sniperDamage;
        }
    }

    // ==================================================

    public void shootBalls(List<Ball> ballsList) {
        if (m_sniper) {
            m_sniper.shootBalls(ballsList);
        }
    }

    // ==================================================

    public override GameObject uiObject {
        get {
            var uiBrickGo = base.uiObject;
            var sprite = m_sniper.shapeSpriteRenderer.sprite;
            var uiSniper = new GameObject(this.m_sniper.name);
            var image = uiSniper.AddComponent<Image>();
            image.sprite = sprite;
            // Local position times 100 maps world units to UI units, and the fixed vector offsets
            // the turret image on the brick.
            image.rectTransform.localPosition = this.transform.localPosition * 100 + new Vector3(5.45f, 45.78f, 0);
            if (this.transform.parent) {
                // Scale is divided by the parent's x scale, or by 0.8 when the brick has no
                // parent.
                image.rectTransform.localScale = this.transform.localScale / this.transform.parent.localScale.x;
            }else {
                image.rectTransform.localScale = this.transform.localScale / 0.8f;
            }
            image.SetNativeSize();
            // Passing true keeps the position and scale set above as world values and converts
            // them relative to the brick's UI object.
            uiSniper.transform.SetParent(uiBrickGo.transform, true);
            return uiBrickGo;
        } set {
        
        }
    }
}
