/*
 * Keeps one scene-persistent registry of inspector-configured resources for bricks, balls, skills,
 * paddles, powerups and particle effects, reachable through sharedManager. Nearly all lookups scan
 * their array linearly and return the first entry whose id or type matches, or null when none
 * does; paddles fall back to the first entry instead. The nested resource classes also build scene
 * objects: sprite icons, brick debris splashes and falling powerup pickups with physics.
 */
using UnityEngine;
using System;

public class PrefabManager : MonoBehaviour
{
    /// <summary>
    /// Describes an icon sprite with an optional overlay sprite, a local offset and a uniform
    /// scale. offsetInHud is not read by the code here.
    /// </summary>
    [Serializable]
    public class IconResource
    {
        public Sprite sprite;
        public Sprite extraSprite;
        public Vector2 offset = Vector2.zero;
        public Vector2 offsetInHud = Vector2.zero;
        public float scale = 1;

        public IconResource()
        {
        }

        public IconResource(Sprite _sprite, Vector2 _offset, float _scale, Sprite _extraSprite = null)
        {
            sprite = _sprite;
            offset = _offset;
            scale = _scale;
            extraSprite = _extraSprite;
        }

        /// <summary>
        /// Creates a sprite object under parent, positioned at offset with depth as its z value.
        /// sprite must be set, because its name becomes the object's name.
        /// </summary>
        public GameObject toGameObject(Transform parent, float depth)
        {
            GameObject result = new GameObject(sprite.name);
            SpriteRenderer renderer = result.AddComponent<SpriteRenderer>();
            renderer.color = Color.white;
            renderer.sprite = sprite;
            result.transform.parent = parent;
            result.transform.localPosition = new Vector3(this.offset.x, this.offset.y, depth);
            result.transform.localScale = new Vector3(this.scale, this.scale, 1);

            if (null != extraSprite)
            {
                GameObject extraGO = new GameObject(extraSprite.name);
                SpriteRenderer extraRenderer = extraGO.AddComponent<SpriteRenderer>();
                extraRenderer.sprite = extraSprite;
                extraRenderer.color = Color.white;
                extraGO.transform.parent = result.transform;
                // The overlay becomes a child of the main sprite at the same x and y, shifted 0.1
                // in local z so the two sprites do not share a depth.
                extraGO.transform.localPosition = new Vector3(0, 0, -0.1f);
                extraGO.transform.localScale = Vector3.one;
            }

            return result;
        }
    }

    [Serializable]
    public class BrickAppereance
    {
        public string key;
        public Sprite[] shapeSprites = new Sprite[0];
        public Sprite[] extraShapeSprites = new Sprite[0];
        public Color[] deprisSplashColors = new Color[0];
    }

    [Serializable]
    public class BrickResource
    {
        public string localIdentifier;
        public int brickMetaId;
        public GameObject brickPrefab;
        [SerializeField]
        private BrickAppereance[] brickAppereance = new BrickAppereance[0];
        [SerializeField]
        private Sprite[] debrisSplashSprites = new Sprite[0];

        /// <summary>
        /// With a filter, the appearance key is chosen by the upgrade level's index and returned
        /// when an appearance has that key. Without a filter, or when no key matches, the
        /// appearance is chosen by the same index directly, and null is returned if none are
        /// configured.
        /// </summary>
        public BrickAppereance getBrickAppereance(BrickMeta brickMeta, BrickUpgradeLevelMeta brickUpgradeLevelMeta, string[] appereanceFilter)
        {
            if (appereanceFilter != null)
            {
                // The index is clamped to the last filter entry. For example, a two-entry filter
                // and upgrade index 3 select appereanceFilter[1].
                String appereance = appereanceFilter[Mathf.Min(appereanceFilter.Length - 1, brickUpgradeLevelMeta.index)];
                foreach (BrickAppereance item in this.brickAppereance)
                {
                    if (appereance.Equals(item.key))
                    {
                        return item;
                    }
                }
            }
            // The index is again clamped to the last element, so higher upgrade levels reuse the
            // final appearance.
            return brickAppereance.Length > 0 ? brickAppereance[Mathf.Min(brickAppereance.Length - 1, brickUpgradeLevelMeta.index)] : null;
        }

        /// <summary>
        /// Scatters count splash sprites around pos under where. Each splash has a random sprite,
        /// tint and rotation and fades out through FadeOut. Nothing is created when no splash
        /// sprites are configured.
        /// </summary>
        public void createDebrisSplashes(Transform where, Vector3 pos, Color[] colors, float radius = 2.0f, int count = 3)
        {
            if (null != debrisSplashSprites && debrisSplashSprites.Length > 0)
            {
                //create brick die explosion
                for (int i = 0; i < count; ++i)
                {
                    GameObject dirt = new GameObject("splash");
                    dirt.transform.parent = where.transform;
                    dirt.transform.localScale = Vector2.one;
                    // Each splash is offset by up to radius in x and y, a square rather than a
                    // circle, and sits at z -1.
                    dirt.transform.localPosition = new Vector3(pos.x + UnityEngine.Random.Range(-radius, radius), pos.y + UnityEngine.Random.Range(-radius, radius), -1);
                    dirt.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f));
                    SpriteRenderer dirtSprite = dirt.AddComponent<SpriteRenderer>();
                    // The cast truncates toward zero, so draws in (-1, 1) give 0. The clamp keeps
                    // the index between 0 and Length - 1, including when the draw reaches the
                    // float range's inclusive maximum.
                    int rand = (int)(UnityEngine.Random.Range(-1f, (float)debrisSplashSprites.Length));
                    dirtSprite.sprite = debrisSplashSprites[Mathf.Max(0,Mathf.Min(rand, debrisSplashSprites.Length - 1))];
                    if (null != colors && colors.Length > 0)
                    {
                        rand = (int)UnityEngine.Random.Range(-1f, (float)colors.Length);
                        dirtSprite.color = colors[Mathf.Max(0,Mathf.Min(rand, colors.Length - 1))];
                    }
                    else
                    {
                        dirtSprite.color = Color.white;
                    }
                    Helper.setGameObjectLayer(dirt, "Camera Depth 1", false);
                    // Both timing arguments are randomized per splash, drawn from [1, 4] and [1,
                    // 2].
                    FadeOut.start(dirt, dirtSprite, UnityEngine.Random.Range(1f, 4f), UnityEngine.Random.Range(1f, 2f));
                }
            }
        }
    }

    /// <summary>
    /// Links a ball meta id to the ball prefab, its icon and a wall-hit particle emitter.
    /// </summary>
    [Serializable]
    public class BallResource
    {
        public string localIdentifier;
        public int ballMetaId;
        public GameObject ballPrefab;
        public IconResource ballIconResource = new IconResource();
        public ParticleSystem ballHitWallEffectEmitter;
    }

    [Serializable]
    public class SkillResource
    {
        public string localIdentifier;
        public int skillMetaId;
        public GameObject skillPrefab;
        public Skill.Type skillType = Skill.Type.None;
        public IconResource skillIconResource = new IconResource();
        public IconResource skillDisabledIconResource = new IconResource();
    }

    /// <summary>
    /// paddleIconResource is an array, while every other resource type here holds a single icon.
    /// </summary>
    [Serializable]
    public class PaddleResource
    {
        public string localIdentifier;
        public int paddleMetaId;
        public GameObject paddlePrefab;
        public String[] paddleBodySizeName;
        public IconResource[] paddleIconResource = new IconResource[0];
    }

    [Serializable]
    public class PowerupResource
    {
        public string localIdentifier;
        public int powerupMetaId;
        public Sprite fallingPowerupSprite;
        public Powerup.Type powerupType = Powerup.Type.Unknown;

        public PowerupResource()
        {
        }

        /// <summary>
        /// Builds a pickup from code rather than a prefab: a sprite, a circle collider, a
        /// Rigidbody2D and a Powerup component of this resource's type, on the Powerups layer.
        /// Returns null when no sprite is assigned, which the spawner checks for.
        /// </summary>
        public Powerup toFallingPowerup(Transform parent, Vector3 pos)
        {
            if (fallingPowerupSprite)
            {
                GameObject powerupGO = new GameObject(fallingPowerupSprite.name);
                powerupGO.transform.parent = parent;
                powerupGO.transform.localPosition = pos;
                powerupGO.transform.localScale = Vector3.one;
                SpriteRenderer powerupSR = powerupGO.AddComponent<SpriteRenderer>();
                powerupSR.sprite = fallingPowerupSprite;
                powerupSR.color = Color.white;
                powerupSR.sortingOrder = 10;
                CircleCollider2D collider = powerupGO.AddComponent<CircleCollider2D>();
                // The collider fits inside the sprite's smaller side. For example, bounds of 0.8
                // by 0.6 give a radius of 0.3.
                collider.radius = Mathf.Min(fallingPowerupSprite.bounds.size.x, fallingPowerupSprite.bounds.size.y) / 2;
                Rigidbody2D body = powerupGO.AddComponent<Rigidbody2D>();
                Powerup powerup = powerupGO.AddComponent<Powerup>();
                powerup.type = powerupType;
                Helper.setGameObjectLayer(powerupGO, "Powerups", true);
                return powerup;
            }
            return null;
        }
    }

    [Serializable]
    public class ParticleEffects
    {
        public ParticleEffect trapDebris;
        public ParticleEffect stars;
        public ParticleEffect trophys;
        public ParticleEffect cartoonExplosion;

        public ParticleEffect ballHitWoodEffect;
        public ParticleEffect ballHitStoneEffect;
        public ParticleEffect ballHitMetalEffect;

        public ParticleEffect fireGunEffect;

        public ParticleEffect woodBrickDie;
        public ParticleEffect stoneBrickDie;
        public ParticleEffect metalBrickDie;
        public ParticleEffect jellyBrickDie;
        public ParticleEffect coreDie;

        public ParticleEffect bubble;
        public ParticleEffect sparks;

        public ParticleEffect[] corePreExplosions;
    }

    /// <summary>
    /// Set by the first instance to run Awake and used as the global access point by other classes.
    /// </summary>
    public static PrefabManager sharedManager = null;

    [SerializeField]
    private GameObject m_gridChunkPrefab;
    [SerializeField]
    private GameObject m_brickMoveArrowsPrefab;
    [SerializeField]
    private GameObject m_coreBrickMoveArrowsPrefab;
    [SerializeField]
    private GameObject m_brickBuildTimePrefab;
    [SerializeField]
    private GameObject m_ballDirSetterPrefab;
    [SerializeField]
    private GameObject m_brickDamageInfoPrefab;
    [SerializeField]
    private PrefabManager.BrickResource[] m_coreBrickResources = new PrefabManager.BrickResource[0];
    [SerializeField]
    private PrefabManager.BrickResource[] m_brickResources = new PrefabManager.BrickResource[0];
    [SerializeField]
    private PrefabManager.BallResource[] m_ballResources = new PrefabManager.BallResource[0];
    [SerializeField]
    private PrefabManager.SkillResource[] m_skillResources = new PrefabManager.SkillResource[0];
    [SerializeField]
    private PrefabManager.PaddleResource[] m_paddleResources = new PrefabManager.PaddleResource[0];
    [SerializeField]
    private PrefabManager.PowerupResource[] m_powerupsResources = new PrefabManager.PowerupResource[0];
    [SerializeField]
    private PrefabManager.ParticleEffects m_particleEffects = new PrefabManager.ParticleEffects();
    [SerializeField]
    private Sprite m_googlePlayGamesIcon = null;

    /// <summary>
    /// The first instance becomes sharedManager and survives scene loads. Any later instance, such
    /// as one in a scene loaded again, is destroyed at once so only one registry stays reachable.
    /// </summary>
    private void Awake()
    {
        if (null == sharedManager)
        {
            sharedManager = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (this != sharedManager)
        {
            Debug.LogWarning("PrefabManager instance already exists. " + gameObject.name + " will be destroyed");
            DestroyImmediate(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Core and ordinary bricks are kept in separate arrays, so the same id can refer to different
    /// resources depending on the core flag.
    /// </summary>
    public PrefabManager.BrickResource brickResourceForBrickMeta(BrickMeta brickMeta)
    {
        if (brickMeta.core)
        {
            return coreBrickResourceForCoreBrickId(brickMeta.id);
        }
        return brickResourceForBrickId(brickMeta.id);
    }

    /// <summary>
    /// Returns the first core resource with a matching id, or null when none matches.
    /// </summary>
    public PrefabManager.BrickResource coreBrickResourceForCoreBrickId(int brickId)
    {
        foreach (PrefabManager.BrickResource resource in m_coreBrickResources)
        {
            if (resource.brickMetaId == brickId)
            {
                return resource;
            }
        }
        return null;
    }

    public PrefabManager.BrickResource brickResourceForBrickId(int brickId)
    {
        foreach (PrefabManager.BrickResource resource in m_brickResources)
        {
            if (resource.brickMetaId == brickId)
            {
                return resource;
            }
        }
        return null;
    }

    public PrefabManager.BallResource ballResourceForBallMeta(BallMeta ballMeta)
    {
        return ballResourceForBallId(ballMeta.id);
    }

    public PrefabManager.BallResource ballResourceForBallId(int ballId)
    {
        foreach (PrefabManager.BallResource resource in m_ballResources)
        {
            if (resource.ballMetaId == ballId)
            {
                return resource;
            }
        }
        return null;
    }

    public int defaultBallMetaId
    {
        get
        {
            // Takes the first ball resource's id, so at least one ball resource must be
            // configured.
            return m_ballResources[0].ballMetaId;
        }
    }

    public PrefabManager.SkillResource[] skillResources
    {
        set
        {
        }
        get
        {
            return m_skillResources;
        }
    }

    /// <summary>
    /// Matches by skill type rather than id. If several resources share a type, the first one wins.
    /// </summary>
    public PrefabManager.SkillResource skillResourceForSkillType(Skill.Type skillType)
    {
        foreach (PrefabManager.SkillResource resource in m_skillResources)
        {
            if (resource.skillType == skillType)
            {
                return resource;
            }
        }
        return null;
    }

    public PrefabManager.SkillResource skillResourceForSkillId(int skillId)
    {
        foreach (PrefabManager.SkillResource resource in m_skillResources)
        {
            if (resource.skillMetaId == skillId)
            {
                return resource;
            }
        }
        return null;
    }

    public PrefabManager.SkillResource skillResourceForSkillMeta(SkillMeta skillMeta)
    {
        return skillResourceForSkillId(skillMeta.id);
    }

    public PrefabManager.PaddleResource paddleResourceForPaddleId(int paddleId)
    {
        foreach (PrefabManager.PaddleResource resource in m_paddleResources)
        {
            if (resource.paddleMetaId == paddleId)
            {
                return resource;
            }
        }
        // Falls back to the first paddle resource instead of null when no id matches, so callers
        // always get a resource as long as the array is not empty.
        return m_paddleResources[0];
    }

    public PrefabManager.PaddleResource paddleResourceForPaddleMeta(PaddleMeta paddleMeta)
    {
        return paddleResourceForPaddleId(paddleMeta.id);
    }

    /// <summary>
    /// Returns null when no resource matches. spawnFallingPowerupFromPowerupMeta then spawns
    /// nothing.
    /// </summary>
    public PrefabManager.PowerupResource powerupResourceForPowerupMeta(PowerupMeta powerupMeta)
    {
        foreach (PrefabManager.PowerupResource resource in m_powerupsResources)
        {
            if (powerupMeta.id == resource.powerupMetaId)
            {
                return resource;
            }
        }
        return null;
    }

    public GameObject gridChunkPrefab
    {
        set
        {
        }
        get
        {
            return m_gridChunkPrefab;
        }
    }

    public GameObject brickMoveArrowsPrefab
    {
        set
        {
        }
        get
        {
            return m_brickMoveArrowsPrefab;
        }
    }

    public GameObject coreBrickMoveArrowsPrefab
    {
        set
        {
        }
        get
        {
            return m_coreBrickMoveArrowsPrefab;
        }
    }

    public GameObject brickBuildTimePrefab
    {
        set
        {
        }
        get
        {
            return m_brickBuildTimePrefab;
        }
    }

    public GameObject ballDirSetterPrefab
    {
        set
        {
        }
        get
        {
            return m_ballDirSetterPrefab;
        }
    }

    public GameObject brickDamageInfoPrefab
    {
        set
        {
        }
        get
        {
            return m_brickDamageInfoPrefab;
        }
    }

    public ParticleEffects particleEffects
    {
        set
        {
        }
        get
        {
            return m_particleEffects;
        }
    }

    public Sprite googlePlayGamesIcon
    {
        set
        {
        }
        get
        {
            return m_googlePlayGamesIcon;
        }
    }
}
