// Stand-in for the Unity engine (its packages and imported-only namespaces): UnityStandardAssets.ImageEffects
// (BlurOptimized), the JellySprite asset (UnityJellySprite, JellySpriteReferencePoint), UnityEngine.SocialPlatforms,
// UnityEngine.AI and UnityEngine.Serialization. Nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// The types here only hold fields; BlurOptimized blurs nothing, unlike the Standard Assets
    /// component, which blurs the camera image.
    /// </summary>
    public class BlurOptimized : MonoBehaviour
    {
        [Range(0.0f, 10.0f)] public float blurSize = 3.0f;
        [Range(1, 4)] public int blurIterations = 2;
        [Range(0, 2)] public int downsample = 1;
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement { string id { get; set; } }
    public interface IUserProfile { string userName { get; } }
    public interface ILocalUser : IUserProfile { }
}

namespace UnityEngine.AI
{
    internal static class Placeholder { }
}

namespace UnityEngine.Serialization
{
    internal static class Placeholder { }
}

public abstract class JellySprite : MonoBehaviour { }

public class UnityJellySprite : JellySprite
{
    public Sprite m_Sprite;
    public void ReInitMaterial() { }
}

public class JellySpriteReferencePoint : MonoBehaviour
{
    GameObject m_ParentJellySprite;
    public GameObject ParentJellySprite { get { return m_ParentJellySprite; } set { m_ParentJellySprite = value; } }
}
