/*
 * Static layout adjustments for devices that Device.currentDevice reports as iPhone X. Each
 * property returns a fixed value when isActive is true and a neutral one otherwise: scale factors
 * of 0.86 against 1, and offsets against 0. The device check runs on every read, and every setter
 * discards the assigned value.
 */
using UnityEngine;

public class iPhoneXSupport
{
    public static bool isActive
    { 
        get
        {
            return Device.currentDevice.iphoneX;
        }
    }

    public static float brickAdjustScaleFactor
    {
        get
        {
            // The ball, bullet and paddle factors below use the same 0.86 value.
            return isActive ? 0.86f : 1.0f;
        }
        set
        {

        }
    }

    public static float brickOriginOffsetX
    {
        get
        {
            // Brick and grid origins share the same 64-unit horizontal offset.
            return isActive ? 64.0f : 0.0f;
        }
        set
        {

        }
    }

    public static float gridOriginOffsetX
    {
        get
        {
            return isActive ? 64.0f : 0.0f;
        }
        set
        {

        }
    }

    public static float ballAdjustScaleFactor
    {
        get
        {
            return isActive ? 0.86f : 1.0f;
        }
        set
        {

        }
    }

    public static float bulletsAdjustScaleFactor
    {
        get
        {
            return isActive ? 0.86f : 1.0f;
        }
        set
        {

        }
    }

    public static float paddleAdjustScaleFactor
    {
        get
        {
            return isActive ? 0.86f : 1.0f;
        }
        set
        {

        }
    }

    public static float hudBallSelectorKeyPositionOffsetY
    {
        get
        {
            // The HUD offsets are negative vertical amounts, and each HUD element has its own
            // size.
            return isActive ? -150.0f : 0.0f;
        }
        set
        {

        }
    }

    public static float hudMapTopPannelOffsetY
    {
        get
        {
            return isActive ? -25.0f : 0.0f;
        }
        set
        {

        }
    }

       public static float hudLevelEditorTopPannelOffsetY
       {
        get
        {
            return isActive ? -18.0f : 0.0f;
        }
        set
        {

        }
    }

    
}
