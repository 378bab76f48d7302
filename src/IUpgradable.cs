using UnityEngine;

/// <summary>
/// Something the player can upgrade (paddle, ball, skill, base brick). level is -1 once the top
/// level is reached, otherwise the index of the next upgrade; cost is float.MaxValue at the top.
/// </summary>
public interface IUpgradable {
    PrefabManager.IconResource icon(UpgradableIconType type);

    GameObject iconGameObject(UpgradableIconType iconType);

    int level { get; }

    int coreLevelNeeded { get; }

    string prompt { get; }

    string promptSubtitle { get; }

    float cost { get; }

    void upgrade();

    string trackingName { get; }

    string smartAdPlace { get; }
}
