/// <summary>
/// Which upgrade level an upgradable's icon shows.
/// </summary>
public enum UpgradableIconType {
    Default,
    Current,
    Prev,
    Next,
}
