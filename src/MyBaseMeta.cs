/*
 * Wraps the player's own base: a LevelMeta layout plus a per-cell build-time grid, with two
 * persistence paths. serialize and the two-argument deserialize form the remote format. Saves
 * write a timestamp, and loads record the offset between local time and the stored one.
 * serializeLocal and deserializeLocal store that offset and a pending-commit flag directly. When
 * no layout is present, load paths build the layout from the default base level; applyEdit
 * replaces the layout between loads and saves.
 */
using UnityEngine;
using System.Collections.Generic;

public class MyBaseMeta : ISerializable {

	private const string kData = "data";
	private const string kBuildTime = "build_time";
	private const string kTimestamp = "timestamp";

	private LevelMeta m_onlineLevelMeta = null;
	private Dictionary m_brickBuildTimeMapping = null;
	private long m_timestampDiff = 0; //being TimeManager.timeIntevalSince1970 - TimeManager.metaSyncTimestamp at Meta.commitChanges().
	private bool m_needsCommitFromLocal = false; //A guaranteed (by exception) commit on next I/O task in local or api, with the current local edited value.

	public MyBaseMeta(){
	}
	
	public Dictionary serialize() {
		Dictionary dict = new Dictionary();
		// Relies on a load method having set the layout first; build time and timestamp are added
		// beside the level fields inside "data".
		Dictionary levelDict = m_onlineLevelMeta.serialize();
		if(m_brickBuildTimeMapping != null){
			levelDict.Add(MyBaseMeta.kBuildTime, m_brickBuildTimeMapping);
		}
		// Writes local now plus the stored offset. Example: a load at local time 1000 reading
		// timestamp 900 stores 100, and a save at local time 1500 writes 1600.
		levelDict.Add(MyBaseMeta.kTimestamp, TimeManager.timeIntevalSince1970 + m_timestampDiff);
		dict.Add(MyBaseMeta.kData, levelDict);
		return dict;
	}
	
	/// <summary>
	/// Loads nothing; loading goes through the overloads that take a default level.
	/// </summary>
	public void deserialize(Dictionary dict){}

	public void deserialize(Dictionary dict, LevelMeta defaultBaseMeta){
		if(dict != null){
			Dictionary levelDict = dict.dictionaryForKey(MyBaseMeta.kData, null);
			if(levelDict != null && levelDict.Count > 0){
				m_onlineLevelMeta = new LevelMeta();
				m_onlineLevelMeta.deserialize(levelDict);

				m_brickBuildTimeMapping = levelDict.dictionaryForKey(MyBaseMeta.kBuildTime, null);
			}

			long timestampNow = TimeManager.timeIntevalSince1970;
			// Read from the root dictionary and defaulting to now, so a missing value gives an
			// offset of 0.
			long timestampInstanceCreation = dict.longValueForKey(MyBaseMeta.kTimestamp, timestampNow);
			m_timestampDiff = timestampNow - timestampInstanceCreation;
		}

		// Reached when dict is null or its data entry is missing or empty; defaultBaseMeta must
		// then be non-null.
		if(m_onlineLevelMeta == null){
			m_onlineLevelMeta = new LevelMeta();
			m_onlineLevelMeta.deserialize(defaultBaseMeta.serialize());
		}
	}

	public LevelMeta editableLevelMeta { get { return m_onlineLevelMeta; } set { } }

	public float[,] brickBuildTime { 
		get { 
			float[,] resultMtx = new float[LevelMeta.kLinesNum, LevelMeta.kRowsNum];

			// With no build-time mapping the grid stays all zeros; a missing line or cell also
			// reads as 0.
			if(m_brickBuildTimeMapping != null){
				for(int i=0;i<LevelMeta.kLinesNum;++i){
					Dictionary lineDict = m_brickBuildTimeMapping.dictionaryForKey((i + 1).ToString(), null);
					if(lineDict != null){
						for(int j=0;j<LevelMeta.kRowsNum;++j){
							resultMtx[i, j] = lineDict.floatValueForKey((j + 1).ToString(), 0f);
						}
					}else{
						for(int j=0;j<LevelMeta.kRowsNum;++j){
							resultMtx[i, j] = 0f;
						}	
					}
				}
			}

			return resultMtx;
		} 
		set { }
	}

	public void applyEdit(LevelMeta.BrickMappingNode[,] _brickMapping, float[,] _brickBuildTime = null){
		m_onlineLevelMeta.assignBrickMapping(_brickMapping);
		// A null build-time argument keeps the previous mapping; a given grid must be at least
		// kLinesNum by kRowsNum.
		if(_brickBuildTime != null){
			m_brickBuildTimeMapping = new Dictionary();
			for(int i=0;i<LevelMeta.kLinesNum;++i){
				Dictionary lineDict = new Dictionary();
				for(int j=0;j<LevelMeta.kRowsNum;++j){
					lineDict.Add((j + 1).ToString(), _brickBuildTime[i, j]);
				}
				m_brickBuildTimeMapping.Add((i + 1).ToString(), lineDict);
			}
		}
	}

	/// Local data manipulation.
	public Dictionary serializeLocal(){
		Dictionary dict = new Dictionary();
		Dictionary levelDict = m_onlineLevelMeta.serialize();
		if(m_brickBuildTimeMapping != null){
			levelDict.Add(MyBaseMeta.kBuildTime, m_brickBuildTimeMapping);
		}
		dict.Add(MyBaseMeta.kData, levelDict);
		dict.Add("timeStampDiff", m_timestampDiff); //no need to overcharge further the serialize method with timestamp.
		dict.Add("needsCommitFromLocal", m_needsCommitFromLocal);
		return dict;
	}

	/// <summary>
	/// Returns false only when dict is null and a layout already exists, leaving everything
	/// unchanged. When dict has no data but a layout exists, the layout is kept while the offset
	/// and commit flag are still overwritten.
	/// </summary>
	public bool deserializeLocal(Dictionary dict, LevelMeta defaultBaseMeta){
		if(dict != null){
			Dictionary levelDict = dict.dictionaryForKey(MyBaseMeta.kData, null);
			if(levelDict != null && levelDict.Count > 0){
				m_onlineLevelMeta = new LevelMeta();
				m_onlineLevelMeta.deserialize(levelDict);
				
				m_brickBuildTimeMapping = levelDict.dictionaryForKey(MyBaseMeta.kBuildTime, null);
			}else if(m_onlineLevelMeta == null){
				m_onlineLevelMeta = new LevelMeta();
				m_onlineLevelMeta.deserialize(defaultBaseMeta.serialize());
			}
			
			m_timestampDiff = dict.longValueForKey("timeStampDiff", 0);
			m_needsCommitFromLocal = dict.boolValueForKey("needsCommitFromLocal", false);

			return true;
		}
		
		if(m_onlineLevelMeta == null){
			m_onlineLevelMeta = new LevelMeta();
			m_onlineLevelMeta.deserialize(defaultBaseMeta.serialize());
			return true;
		}

		return false;
	}

	public bool needsCommitFromLocal { get { return m_needsCommitFromLocal; } set { m_needsCommitFromLocal = value; } }
}
