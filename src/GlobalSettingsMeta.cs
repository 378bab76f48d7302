/*
 * Holds game-wide tuning values read from the "general" sub-dictionary of the Dictionary given to
 * deserialize. These cover lives and refill time, the gold-to-silver rate, skill energy, ball
 * speed and gravity, resource percents, power-up settings, paddle offset, auto-pause factor, gold
 * to fill lives, level position, and a list of standard brick appearance names. Several reads pass
 * nonzero defaults, and the ball speed is doubled on read. serialize returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GlobalSettingsMeta : ISerializable
{
    public const string kMaximumLifesNum = "maximum_lives_num";
    public const string kRefillLifeTime = "refill_life_time";
    public const string kGold2Silver = "gold_silver";
    public const string kSkillPowerAtLevelStartup = "start_skillenergy";
    public const string kSkillPowerPerDestroyedBrick = "skillenergy_brick";
    public const string kBallSpeed = "ball_speed";
    public const string kBallGravity = "ball_gravity";
    public const string kStealResourcesPercent = "percent_steal_resources";
    public const string kBrickAppereance = "brick_appearance";
    public const string kPowerupsPercentageBaseLevel = "powerups_percentage_base_level";
    public const string kPowerupsFallingSpeed = "powerups_falling_speed";
    public const string kSellBrickResourcesPercent = "sell_brick_percent_gain";
    public const string kPaddleTrackMovementOffset = "paddle_track_movement_offset";
    public const string kAutoPauseTimeFactor = "autopause_time_factor";
    public const string kFillLifesGold = "fill_lifes_gold";
    public const string kLevelPosition = "level_position";

    
    int m_maximumLifesNum;
    float m_refillLifeTime;
    float m_gold2Silver;
    float m_skillPowerAtLevelStartup;
    float m_skillPowerPerDestroyedBrick;
    float m_ballSpeed = 1.0f; //value from control panel '1' will be actual ball speed '2' (double)
    float m_ballGravity;
    float m_stealResourcesPercent;
    /// <summary>
    /// One name per entry of brick_appearance, ordered by the keys "1", "2" and so on, each
    /// lower-cased.
    /// </summary>
    string[] m_stdBrickAppereance;
    float m_powerupsPercentageBaseLevel;
    float m_powerupsFallingSpeed;

    float m_sellBrickResourcesPercent;
    /// <summary>
    /// Starts at 12, the same value passed as the default when deserialize reads it.
    /// </summary>
    float m_paddleTrackMovementOffset = 12.0f;
    
    float m_autoPauseTimeFactor;
    float m_fillLifesGold;
    int m_levelPosition;
    
    public int maximumLifesNum { get { return m_maximumLifesNum; } }
    public float refillLifeTime { get { return m_refillLifeTime; } }
    public float gold2Silver { get { return m_gold2Silver; } }
    public float skillPowerAtLevelStartup { get { return m_skillPowerAtLevelStartup; } }
    public float skillPowerPerDestroyedBrick { get { return m_skillPowerPerDestroyedBrick; } }
    public float ballSpeed { get { return m_ballSpeed; } }
    public float ballGravity { get { return m_ballGravity; } }
    public float stealResourcesPercent { get { return m_stealResourcesPercent; } }
    public float powerupsPercentageBaseLevel { get { return m_powerupsPercentageBaseLevel; } }
    public float powerupsFallingSpeed { get { return m_powerupsFallingSpeed; } }
    
    public string[] stdBrickAppereance { get { return m_stdBrickAppereance; } }

    public float sellBrickResourcesPercent { get { return m_sellBrickResourcesPercent; } }
    public float paddleTrackMovementOffset { get { return m_paddleTrackMovementOffset; } }
    
    public float autoPauseTimeFactor { get { return m_autoPauseTimeFactor; } }
    public float fillLifesGold { get { return m_fillLifesGold; } }
    public int levelPosition { get { return m_levelPosition; } }

    public GlobalSettingsMeta() {}
    
    public Dictionary serialize() { return null; }
    
    public void deserialize(Dictionary dict)
    {
        // The outer Dictionary is replaced by its "general" sub-dictionary, so every later key is
        // looked up inside that.
        dict = dict.dictionaryForKey("general", null);
        m_maximumLifesNum = dict.intValueForKey(kMaximumLifesNum, 0);
        m_refillLifeTime = dict.floatValueForKey(kRefillLifeTime, 0);
        m_gold2Silver = dict.floatValueForKey(kGold2Silver, 0);
        // The start-up skill energy goes through Helper.nonZeroValue together with 10.0.
        m_skillPowerAtLevelStartup = Helper.nonZeroValue(dict.floatValueForKey(kSkillPowerAtLevelStartup), 10.0f);
        m_skillPowerPerDestroyedBrick = dict.floatValueForKey(kSkillPowerPerDestroyedBrick, 0);
        // A source value of 0.75 gives 1.5; the field's initial 1 is overwritten even when the
        // read returns its 0 default.
        m_ballSpeed = dict.floatValueForKey(kBallSpeed, 0) * 2.0f;
        m_ballGravity = dict.floatValueForKey(kBallGravity, 0);
        m_stealResourcesPercent = dict.floatValueForKey(kStealResourcesPercent, 0);
        m_powerupsPercentageBaseLevel = dict.floatValueForKey(kPowerupsPercentageBaseLevel, 0);
        m_powerupsFallingSpeed = dict.floatValueForKey(kPowerupsFallingSpeed, 10);
        m_sellBrickResourcesPercent = dict.floatValueForKey(kSellBrickResourcesPercent, 25);
        m_paddleTrackMovementOffset = dict.floatValueForKey(kPaddleTrackMovementOffset, 12.0f);
        m_autoPauseTimeFactor = dict.floatValueForKey(kAutoPauseTimeFactor, .02f);
        m_fillLifesGold = dict.floatValueForKey(kFillLifesGold, 10.0f);

        Dictionary dictBrickApperance = dict.dictionaryForKey(kBrickAppereance, null);
        if(null != dictBrickApperance)
        {
            // The array length is the entry count, and entries are fetched by 1-based keys, so
            // keys "1" to "3" fill indices 0 to 2.
            m_stdBrickAppereance = new string[dictBrickApperance.Count];
            for(int i = 0; i < dictBrickApperance.Count; ++i)
            {
                m_stdBrickAppereance[i] = dictBrickApperance.stringValueForKey((i+1).ToString(), null).ToLower();
            }
        }

        m_levelPosition = dict.intValueForKey(kLevelPosition, 0);
    }
}
