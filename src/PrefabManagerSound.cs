/*
 * Keeps one scene-persistent table that maps sound types to audio clips and is reached through
 * sharedManager. The singleton handling in Awake matches PrefabManager. audioClipForSoundType uses
 * the first entry of the requested type and returns either its first clip or a random one; it
 * returns null when no entry matches.
 */
using UnityEngine;
using System;

public class PrefabManagerSound : MonoBehaviour
{
    [Serializable]
    public enum SoundType
    {
        PaddleHit,
        CoreHit,
        JellyHit,
        StoneHit,
        MetalHit,
        WoodHit,
        WallHit,
        BallLost,

        PowerupGenerated,
        PowerupCollected,

        LaserFire,
        CannonShot,
        BulletExplode,
        RocketShot,

        Balloon,
        Wow,
        Boo,
        Star1,
        Star2,
        Star3,
        GameOverLoose,

        PopupAppear,
        PopupDissapear,

        Unknown,
        /// <summary>
        /// This name shares Star1's value, so asking for either one finds the same table entry.
        /// </summary>
        COMBO_ORANGE = Star1,
    }

    [Serializable]
    private class SoundPrefab
    {
        public SoundType soundType = SoundType.Unknown;
        public AudioClip[] audioClips = new AudioClip[1];
    }

    /// <summary>
    /// The 23 default slots match the 23 sound types listed before Unknown.
    /// </summary>
    [SerializeField]
    private SoundPrefab[] m_soundPrefabs = new SoundPrefab[23];

    public static PrefabManagerSound sharedManager;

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

    public AudioClip audioClipForSoundType(SoundType soundType, bool random = false)
    {
        foreach (SoundPrefab soundPrefab in m_soundPrefabs)
        {
            if (soundPrefab.soundType == soundType)
            {
                if (random)
                {
                    // The integer overload of Random.Range excludes its maximum, so every clip in
                    // the entry can be chosen and the index stays in range.
                    return soundPrefab.audioClips[UnityEngine.Random.Range(0, soundPrefab.audioClips.Length)];
                }
                return soundPrefab.audioClips[0];
            }
        }
        return null;
    }
}
