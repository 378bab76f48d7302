/*
 * Holds one level's settings and brick layout, read from and written to a string-keyed dictionary.
 * deserialize copies the scalar fields and keeps the raw nested "pos" and "balls" dictionaries.
 * bricksMapping and ballsToUse turn those into a typed grid and array on each read.
 * assignBrickMapping packs an edited grid back into the "pos" dictionary that serialize emits.
 * Grid size comes from two static values shared by every instance, so grids read or packed before
 * and after a resize differ in shape.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LevelMeta : ISerializable
{
	/// <summary>
	/// Floor for the grid size: assignLinesAndRowsNum ignores any value up to and including this
	/// one.
	/// </summary>
	public const int kLegacyLinesRowsNum = 8;
	
	public const string kId = "id"; 
	public const string kLevel = "level";
	public const string kIdChapter = "idChapter";
	public const string kName = "name";
	public const string kPos = "pos";
	public const string kBalls = "balls";
	public const string kTime = "time";
	public const string kXpNeeded = "xp_needed";
	public const string kStarsWeightFactor = "stars_weight_factor";
	public const string kPowerupsPercentage = "powerups_percentage";

	/// <summary>
	/// Backing store read by every grid, packing call and MyBaseMeta build-time grid; only
	/// assignLinesAndRowsNum writes it, and the public setter merely logs.
	/// </summary>
	private static int _kLinesNum = 8; 
	public static int kLinesNum {
		get { return _kLinesNum; }
		set { Debug.Log("Not permited use assignLinesAndRowsNum() to update kLinesNum value"); }
	}

	private static int _kRowsNum = 8;
	public static int kRowsNum { 
		get { return _kRowsNum; } 
		set { Debug.Log("Not permited use assignLinesAndRowsNum() to update kRowsNum value"); }
	}

	/// <summary>
	/// Sets both dimensions to the same value, so the grid stays square. Example: 6 or 8 leave the
	/// size unchanged, 10 gives a 10×10 grid, and a later 9 shrinks it to 9×9, but nothing brings
	/// it back to 8.
	/// </summary>
	public static void assignLinesAndRowsNum(int value){
		if(value > kLegacyLinesRowsNum){
			_kLinesNum = value;
			_kRowsNum = value;
		}
	}

	/// <summary>
	/// Fixed cell of a layout: the property setters are empty, so a node keeps the brick id and
	/// 0-based upgrade index it was built with.
	/// </summary>
	public class BrickMappingNode {
		private int m_usedBrickId;
		private int m_usedBrickUpgradeLevelIndex; //value between 0 and 2.

		public BrickMappingNode(int _usedBrickId, int _usedBrickUpgradeLevelIndex){
			m_usedBrickId = _usedBrickId;
			m_usedBrickUpgradeLevelIndex = _usedBrickUpgradeLevelIndex;
		}

		public int usedBrickId { get { return m_usedBrickId; } set { } }

		public int usedBrickUpgradeLevelIndex { get { return m_usedBrickUpgradeLevelIndex; } set { } }
	}

	public class BallToUseNode {
		private int m_usedBallId;
		private int m_availableBallsNum; 

		public BallToUseNode(int _usedBallId, int _availableBallsNum){
			m_usedBallId = _usedBallId;
			m_availableBallsNum = _availableBallsNum;
		}

		public int usedBallId { get { return m_usedBallId; } set { } }
		
		public int availableBallsNum { get { return m_availableBallsNum; } set { } }
	}
	
	private int m_id;
	private int m_idChapter;
	private int m_level;
	private string m_name = string.Empty;
	private float m_time;
	private float m_xpNeeded;
	private float m_starsWeightFactor = 1f;
	private float m_powerupsPercentage;
	
	private Dictionary m_brickPosInfoDict;  //key = 1...N, value = dict with keys 1...N with the selected Brick Id (or zero if no brick is to be shown) on that location.
	private Dictionary m_ballsToUseInfoDict; //key = ball id, value = available balls num.
	private bool m_usesGreenCoreBrick;

	public LevelMeta(){}
	
	public Dictionary serialize() {
		Dictionary dict = new Dictionary();
		dict[LevelMeta.kId] = m_id;
		dict[LevelMeta.kIdChapter] = m_idChapter;
		dict[LevelMeta.kLevel] = m_level;
		dict[LevelMeta.kName] = m_name;
		dict[LevelMeta.kTime] = m_time;
		dict[LevelMeta.kXpNeeded] = m_xpNeeded;
		dict[LevelMeta.kStarsWeightFactor] = m_starsWeightFactor;
		dict[LevelMeta.kPos] = m_brickPosInfoDict;
		// The balls entry is written only when present, while pos is written even when null.
		if(m_ballsToUseInfoDict != null){
			dict[LevelMeta.kBalls] = m_ballsToUseInfoDict;
		}
		dict[LevelMeta.kPowerupsPercentage] = m_powerupsPercentage;
		
		return dict;
	}
	
	public void deserialize(Dictionary dict) {
		m_id = dict.intValueForKey(LevelMeta.kId, 0);
		m_idChapter = dict.intValueForKey(LevelMeta.kIdChapter, 0);
		m_level = dict.intValueForKey(LevelMeta.kLevel, 0);
		m_name = dict.stringValueForKey(LevelMeta.kName, null);
		m_time = dict.floatValueForKey(LevelMeta.kTime, 0);
		m_xpNeeded = dict.floatValueForKey(LevelMeta.kXpNeeded, 0);
		// The fallback of 1 matches the field's initial value, so a missing factor behaves like a
		// freshly constructed meta.
		m_starsWeightFactor = dict.floatValueForKey(LevelMeta.kStarsWeightFactor, 1);
		m_brickPosInfoDict = dict.dictionaryForKey(LevelMeta.kPos, null);
		m_ballsToUseInfoDict = dict.dictionaryForKey(LevelMeta.kBalls, null);
		m_powerupsPercentage = dict.floatValueForKey(LevelMeta.kPowerupsPercentage, 0);
	}

	public LevelMeta.BrickMappingNode[,] bricksMapping {            
		get{
			// A new matrix is built on every read, indexed [line, row], with 0-based indices
			// mapped to keys "1".."N". A missing line leaves that whole row of cells null, and a
			// missing cell string gives a null node.
			LevelMeta.BrickMappingNode[,] mtx = new LevelMeta.BrickMappingNode[kLinesNum, kRowsNum];
			for(int j=0;j<kLinesNum;++j){
				Dictionary lineDict = m_brickPosInfoDict.dictionaryForKey((j + 1).ToString(), null);
				if( lineDict != null ){
					for(int i=0;i<kRowsNum;++i){
						mtx[j, i] = BrickMappingNode_parseFromString(lineDict.stringValueForKey((i + 1).ToString(), null));
                    }
                } else {
					for(int i=0;i<kRowsNum;++i){
					    mtx[j, i] = null;
					}
                }
			}
			return mtx;
        }        
    }

	/// <summary>
	/// Parses "brickId_upgrade" with a 1-based upgrade in the text. Example: "12_3" gives brick 12
	/// at upgrade index 2, while "12" or an empty string give null. Parts after the second are
	/// ignored, and non-numeric parts make int.Parse throw.
	/// </summary>
	private LevelMeta.BrickMappingNode BrickMappingNode_parseFromString(string str){
		if(!string.IsNullOrEmpty(str)){
			string[] strList = str.Split('_');
			if(strList.Length >= 2){
				LevelMeta.BrickMappingNode node = new LevelMeta.BrickMappingNode(int.Parse(strList[0]), int.Parse(strList[1]) - 1);
				return node;
			}
		}
		return null;
	}

	private Dictionary BrickMappingNode_pack(LevelMeta.BrickMappingNode[,] mtx){
		Dictionary dict = new Dictionary();
		for(int j=0;j<kLinesNum;++j){
			Dictionary lineDict = new Dictionary();
			for(int i=0;i<kRowsNum;++i){
				LevelMeta.BrickMappingNode node = mtx[j,i];
				// Inverse of the parser: node (12, 2) becomes "12_3" and an empty cell becomes an
				// empty string, so a packed grid reads back to the same nodes.
				lineDict[(i + 1).ToString()] = node != null ? string.Format("{0}_{1}",node.usedBrickId, node.usedBrickUpgradeLevelIndex + 1) : string.Empty;
			}
			dict[(j + 1).ToString()] = lineDict;
		}
		return dict;
    }

	public int id { get { return m_id; } }
	
	public int idChapter { get { return m_idChapter; } }
	
	public int level { get { return m_level; } }
	
	public string name { get { return m_name; } }
	
	public float time { get { return m_time; } }
	
	public float xpNeeded { get { return m_xpNeeded; } }

	public float starsWeightFactor { get { return m_starsWeightFactor; } }

	public float powerupsPercentage { get { return m_powerupsPercentage; } }

	public LevelMeta.BallToUseNode[] ballsToUse { 
		get { 
			if(m_ballsToUseInfoDict != null){
				// Sized to the entry count and filled in enumeration order. counter starts at -1
				// and is pre-incremented, so the first entry lands at index 0. Keys are ball ids
				// and values are counts, both parsed as int.
				LevelMeta.BallToUseNode[] nodeList = new LevelMeta.BallToUseNode[m_ballsToUseInfoDict.Count];
				int counter = -1;
				m_ballsToUseInfoDict.foreachKVP<string>( (key, value) => { 
					LevelMeta.BallToUseNode node = new LevelMeta.BallToUseNode(int.Parse(key), int.Parse(value)); 
					nodeList[++counter] = node;
				} );
				return nodeList;
			}
			return null; 
		} 
	}

	public void assignBrickMapping(LevelMeta.BrickMappingNode[,] mtx){
		m_brickPosInfoDict = BrickMappingNode_pack(mtx);
	}

	/// <summary>
	/// True as soon as any cell holds a brick, so a layout whose cells are all empty is invalid.
	/// The setter ignores assignments.
	/// </summary>
	public bool isValid { 
		get{
			LevelMeta.BrickMappingNode[,] mtx = bricksMapping;
			for(int j=0;j<kLinesNum;++j){
				for(int i=0;i<kRowsNum;++i){
					if( mtx[j, i] != null )
					   return true;
				}
			}
			return false;
		}        
		set { }
	}

	public string backgroundName { 
		get{
			// Chapters 4 to 6 use the chapter_2 background and 7 to 9 use chapter_3; every other
			// id, including a missing one read as 0, gets the default.
			switch(idChapter)
			{
				case 4:
				case 5:
				case 6:
					return "chapter_2_game_background";
				case 7:
				case 8:
				case 9:
					return "chapter_3_game_background";
				default:
					return "default_game_background";
			}
		}        
		set { }
	}

	public int ingameSoundIndex { 
		get{
			// Same chapter bands as backgroundName: 4–6 give 1, 7–9 give 2, anything else gives 0.
			switch(idChapter)
			{
			case 4:
			case 5:
			case 6:
				return 1;
			case 7:
			case 8:
			case 9:
				return 2;
			default:
				return 0;
			}
		}        
		set { }
	}

	/// <summary>
	/// Changed only through this property; serialize and deserialize leave this flag out.
	/// </summary>
	public bool usesGreenCoreBrick { get { return m_usesGreenCoreBrick; } set { m_usesGreenCoreBrick = value; } }
}
