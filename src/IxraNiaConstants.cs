/*
 * Shared game constants: depth values for 2D layering of menus, HUD, paddles, bricks and balls,
 * physics layer names, level bounds and timing, and player photo sizes.
 */
using UnityEngine;

public class IxraNiaConstants
{
	//-------------- 2D Constants --------------
	public const float kMenuDepth = 80;
	/// <summary>
	/// Popups share the menu depth of 80.
	/// </summary>
	public const float kPopupsDepth = 80;
	
	public const float kHudDepth = 50;
	
	public const float kPaddleControllerDepth = -200;
	
	public const float kPaddleDepth = -70;
	public const float kGameBackgroundDepth = -60;
	public const float kBrickDepth = -80;
	public const float kBallDepth = -100;
	
	/// <summary>
	/// Divided by 100, so 1536 by 800 becomes 15.36 by 8.
	/// </summary>
	public static Vector2 kPaddleControllerBoxColliderSize = new Vector2(1536, 800) / 100;
	/// <summary>
	/// Divided by 100, so this gives -4.5 and 4.5.
	/// </summary>
	public static Vector2 kLevelInnerMargins = new Vector2(-450, 450) / 100;
	
	public const float kChapterDepth = -50;
	
	public const float kSkillsControllerSizeExtraPadding = 2;
	
	//-------------- 3D Constants --------------
	public const string kLevelLayer = "Level";
	public const string kBricksLayer = "Bricks";
	public const string kBallsLayer = "Balls";
	public const string kNoPaddleCollisionLayer = "NoPaddleCollision";
	public const string kPaddlesLayer = "Paddles";
	public const string kBulletsLayer = "Bullets";
	public const string kPowerupsLayer = "Powerups";
	/// <summary>
	/// The paddle controller uses Unity's built-in Default layer instead of a custom one.
	/// </summary>
	public const string kPaddleControllerLayer = "Default";
	public const string kBulletsHitBallLayer = "BulletsHitBall";
	
	//-------------- Other Constants --------------
	public const float kLevelOutsidePos = -10f;
	public const float kDefaultLevelTime = 90f;
	
	public static Vector2 kPlayerPhotoMediumSize = new Vector2(300, 300);
	public static Vector2 kPlayerPhotoSmallSize = new Vector2(220, 220);
	public static Vector2 kPlayerPhotoTinySize = new Vector2(160, 160);
	public static Vector2 kPlayerPhotoTinyestSize = new Vector2(120, 120);
}
