/*
 * Holds player progress as lists of ball, skill and paddle upgrade levels, chapter state and level
 * stars, each keyed by a meta id. deserialize rebuilds all lists from a nested dictionary, and
 * serialize writes the same shape back, leaving empty sections out. Lookups search the lists
 * linearly, and the new…Data methods return an existing entry or append one, so each id normally
 * appears once. merge folds another save into this one, keeping the union of ids and the higher
 * value of each field.
 */
using UnityEngine;
using System.Collections.Generic;


public class SaveGame : ISerializable
{
	/// <summary>
	/// Top-level keys of the serialized dictionary. Each names a section that maps meta id strings
	/// to values.
	/// </summary>
	private const string kBallsData 			= "balls_upgrades";
	private const string kSkillsData 			= "skills_upgrades";
	private const string kPaddlesData 			= "paddles_upgrades";
	private const string kUnlockedChaptersData 	= "unlocked_chapters";
	private const string kLevelsData 			= "levels_data";
	private const string kSelectedChapterId 	= "selected_chapter_id";

	/// <summary>
	/// The id is internal and becomes the entry's key when serialized, while upgradeLevelIndex is
	/// zero-based.
	/// </summary>
	public class ball_t
	{
		internal int ballMetaId = 0;
		public int upgradeLevelIndex = 0;
	}

	public class skill_t
	{
		internal int skillMetaId = 0;
		public int upgradeLevelIndex = 0;
	}

	public class paddle_t
	{
		internal int paddleMetaId = 0;
		public int upgradeLevelIndex = 0;
	}

	/// <summary>
	/// Serialized as its own small dictionary under its chapter id. The id itself is not stored
	/// inside it.
	/// </summary>
	public class chapter_t : ISerializable
	{
		private const string kIntroPlayed 				= "intro_played";
		private const string kLastUnlockedLevelId 		= "last_unlocked_level_id";

		//** FIELDS

		internal int chapterMetaId 							= 0;
		public bool introPlayed 							= false;
		public int lastUnlockedLevelMetaId 					= 0;

		//** PUBLIC METHODS

		public void deserialize(Dictionary dict)
		{
			// Missing keys fall back to false and 0, so an empty dictionary gives a fresh chapter.
			introPlayed					= dict.boolValueForKey(kIntroPlayed, false);
			lastUnlockedLevelMetaId 	= dict.intValueForKey(kLastUnlockedLevelId, 0);
		}

		public Dictionary serialize()
		{
			Dictionary dict 			= new Dictionary();
			dict.Add(kIntroPlayed, introPlayed);
			dict.Add(kLastUnlockedLevelId, lastUnlockedLevelMetaId);
			return dict;
		}
	}

	public class level_t : ISerializable
	{
		private const string kStars 			= "stars";

		//** FIELDS

		internal int levelMetaId 					= 0;
		public int stars 							= 0;

		//** PUBLIC METHODS

		public void deserialize(Dictionary dict)
		{
			stars		= dict.intValueForKey(kStars, 0);
		}

		public Dictionary serialize()
		{
			Dictionary dict = new Dictionary();
			dict.Add(kStars, stars);
			return dict;
		}

		/// <summary>
		/// Any star count above zero means completed. playedLevelsCount uses the same test.
		/// </summary>
		public bool isLevelCompleted()
		{
			return (stars > 0);
		}
	}


	//*************************************************************************//
	// DATA
	//*************************************************************************//

	private int m_selectedChapterId						= 0;
	/// <summary>
	/// Only the isDirty setter writes this. No method here changes it.
	/// </summary>
	private bool m_isDirty								= false;
	private List<ball_t> m_ballsData 					= new List<ball_t>();
	private List<skill_t> m_skillsData 					= new List<skill_t>();
	private List<paddle_t> m_paddlesData 				= new List<paddle_t>();
	private List<chapter_t> m_chaptersData 				= new List<chapter_t>();
	private List<level_t> m_levelsData 					= new List<level_t>();


	//*************************************************************************//
	// DESERIALIZATION
	//*************************************************************************//

	public void deserialize(Dictionary dict)
	{
		// Everything is cleared first, so a null dictionary or a missing section leaves that part
		// empty instead of keeping old data.
		m_ballsData.Clear();
		m_skillsData.Clear();
		m_paddlesData.Clear();
		m_chaptersData.Clear();
		m_levelsData.Clear();
		m_selectedChapterId 		= 0;

		if (dict == null)
		{
			return;
		}

		Dictionary ballsDict 		= dict.dictionaryForKey(kBallsData, null);
		Dictionary skillsDict 		= dict.dictionaryForKey(kSkillsData, null);
		Dictionary paddlesDict 		= dict.dictionaryForKey(kPaddlesData, null);
		Dictionary chaptersDict 	= dict.dictionaryForKey(kUnlockedChaptersData, null);
		Dictionary levelsDict 		= dict.dictionaryForKey(kLevelsData, null);


		// #Deserialize Balls

		Dictionary.foreachKVP(ballsDict, delegate(string key, long value)
		{
			ball_t ballData = new ball_t();
			// Keys must be integer strings, since int.Parse throws on anything else.
			ballData.ballMetaId = int.Parse(key);
			// Stored values are one-based, e.g. a stored 3 becomes index 2 here and is written
			// back as 3 by serialize.
			ballData.upgradeLevelIndex = ((int)value) - 1;
			m_ballsData.Add(ballData);
		});


		// #Deserialize Skills

		Dictionary.foreachKVP(skillsDict, delegate(string key, long value)
		{
			skill_t skillData = new skill_t();
			skillData.skillMetaId = int.Parse(key);
			skillData.upgradeLevelIndex = ((int)value) - 1;
			m_skillsData.Add(skillData);
		});


		// #Deserialize Paddles

		Dictionary.foreachKVP(paddlesDict, delegate(string key, long value)
		{
			paddle_t paddleData = new paddle_t();
			paddleData.paddleMetaId = int.Parse(key);
			paddleData.upgradeLevelIndex = ((int)value) - 1;
			m_paddlesData.Add(paddleData);
		});


		// #Deserialize Chapter

		Dictionary.foreachKVP(chaptersDict, delegate(string key, Dictionary value)
		{
			chapter_t chapterData = new chapter_t();
			chapterData.chapterMetaId = int.Parse(key);
			// Chapter and level values are nested dictionaries handed to the entry's own
			// deserialize.
			chapterData.deserialize(value);
			m_chaptersData.Add(chapterData);
		});


		// #Deserialize Levels

		Dictionary.foreachKVP(levelsDict, delegate(string key, Dictionary value)
		{
			level_t levelData = new level_t();
			levelData.levelMetaId = int.Parse(key);
			levelData.deserialize(value);
			m_levelsData.Add(levelData);
		});

		// Read last. An absent value leaves 0, which the selectedChapterId getter reports as
		// chapter 1.
		m_selectedChapterId = dict.intValueForKey(kSelectedChapterId, 0);
	}


	//*************************************************************************//
	// SERIALIZATION
	//*************************************************************************//

	public Dictionary serialize()
	{
		// Each section is written only when its list is non-empty, mirroring how deserialize
		// treats missing sections.
		Dictionary dict = new Dictionary();

		if (m_ballsData.Count != 0)
		{
			Dictionary ballsDict 	= new Dictionary();
			foreach(var item in m_ballsData)
			{
				// Adding one restores the stored one-based value.
				ballsDict.Add(item.ballMetaId.ToString(), item.upgradeLevelIndex + 1);
			}
			dict.Add(kBallsData, ballsDict);
		}

		if (m_skillsData.Count != 0)
		{
			Dictionary skillsDict 	= new Dictionary();
			foreach(var item in m_skillsData)
			{
				skillsDict.Add(item.skillMetaId.ToString(), item.upgradeLevelIndex + 1);
			}
			dict.Add(kSkillsData, skillsDict);
		}

		if (m_paddlesData.Count != 0)
		{
			Dictionary paddlesDict 	= new Dictionary();
			foreach(var item in m_paddlesData)
			{
				paddlesDict.Add(item.paddleMetaId.ToString(), item.upgradeLevelIndex + 1);
			}
			dict.Add(kPaddlesData, paddlesDict);
		}

		if (m_chaptersData.Count != 0)
		{
			Dictionary chaptersDict = new Dictionary();
			foreach(var item in m_chaptersData)
			{
				chaptersDict.Add(item.chapterMetaId.ToString(), item.serialize());
			}
			dict.Add(kUnlockedChaptersData, chaptersDict);
		}

		if (m_levelsData.Count != 0)
		{
			Dictionary levelsDict 	= new Dictionary();
			foreach(var item in m_levelsData)
			{
				levelsDict.Add(
					item.levelMetaId.ToString(),
					item.serialize()
				);
			}
			dict.Add(kLevelsData, levelsDict);
		}

		// Zero is left out, so a save with no selection round-trips to 0.
		if (m_selectedChapterId != 0)
		{
			dict.Add(kSelectedChapterId, m_selectedChapterId);
		}

		return dict;
	}


	//*************************************************************************//
	// GETTER AND SETTERS
	//*************************************************************************//

	public ball_t ballData(int ballMetaId)
	{
		// A linear search that returns the first match, or null if the id is absent.
		ball_t ret = m_ballsData.Find(delegate(ball_t x) {
			return ( x.ballMetaId == ballMetaId );
		});
		return ret;
	}

	/// <summary>
	/// Returns the existing entry when the id is present, so repeated calls never add duplicates.
	/// </summary>
	public ball_t newBallData(int ballMetaId)
	{
		ball_t ret = ballData(ballMetaId);
		if (ret == null)
		{
			ret = new ball_t();
			ret.ballMetaId = ballMetaId;
			m_ballsData.Add(ret);
		}
		return ret;
	}

	public skill_t skillData(int skillMetaId)
	{
		skill_t ret = m_skillsData.Find(delegate(skill_t x) {
			return ( x.skillMetaId == skillMetaId );
		});
		return ret;
	}

	public skill_t newSkillData(int skillMetaId)
	{
		skill_t ret = skillData(skillMetaId);
		if (ret == null)
		{
			ret = new skill_t();
			ret.skillMetaId = skillMetaId;
			m_skillsData.Add(ret);
		}
		return ret;
	}

	public paddle_t paddleData(int paddleMetaId)
	{
		paddle_t ret = m_paddlesData.Find(delegate(paddle_t x) {
			return ( x.paddleMetaId == paddleMetaId );
		});
		return ret;
	}

	public paddle_t newPaddleData(int paddleMetaId)
	{
		paddle_t ret = paddleData(paddleMetaId);
		if (ret == null)
		{
			ret = new paddle_t();
			ret.paddleMetaId = paddleMetaId;
			m_paddlesData.Add(ret);
		}
		return ret;
	}

	public chapter_t chapterData(int chapterMetaId)
	{
		chapter_t ret = m_chaptersData.Find(delegate(chapter_t x) {
			return ( x.chapterMetaId == chapterMetaId );
		});
		return ret;
	}

	public chapter_t newChapterData(int chapterMetaId)
	{
		chapter_t ret = chapterData(chapterMetaId);
		if (ret == null)
		{
			ret = new chapter_t();
			ret.chapterMetaId = chapterMetaId;
			m_chaptersData.Add(ret);
		}
		return ret;
	}

	public level_t levelData(int levelMetaId)
	{
		level_t ret = m_levelsData.Find(delegate(level_t x) {
			return ( x.levelMetaId == levelMetaId );
		});
		return ret;
	}

	public level_t newLevelData(int levelMetaId)
	{
		level_t ret = levelData(levelMetaId);
		if (ret == null)
		{
			ret = new level_t();
			ret.levelMetaId = levelMetaId;
			m_levelsData.Add(ret);
		}
		return ret;
	}

	public int selectedChapterId
	{
		// Zero or negative stored values read as chapter 1. The setter stores any value as given,
		// and serialize writes only non-zero ones.
		get { return m_selectedChapterId > 0 ? m_selectedChapterId : 1; }
		set { m_selectedChapterId = value; }

	}

	public bool isDirty
	{
		get { return m_isDirty; }
		set { m_isDirty = value; }
	}

	public int levelsCount
	{
		get { return m_levelsData.Count; }
	}

	/// <summary>
	/// Counts levels with at least one star, while levelsCount counts every stored level, including
	/// those with zero stars.
	/// </summary>
	public int playedLevelsCount
	{
		get { 
			int ret = 0;

			foreach (var item in m_levelsData)
			{
				if (item.stars > 0)
						ret++;
			}

			return ret;
		}
	}

	/// <summary>
	/// Total stars across stored levels, e.g. levels with 3, 0 and 2 stars give 5.
	/// </summary>
	public int wonStars
	{
		get {
			int ret = 0;

			for (int i = 0; i < m_levelsData.Count; i++)
				ret += m_levelsData[i].stars;

			return ret;
		}
	}

	//*************************************************************************//
	// MERGE
	//*************************************************************************//

	private void mergeBalls(SaveGame alt)
	{
		// Entries from this save are kept first, in their order. Ids only the other save has are
		// then appended as the same instances, not copies.
		List<ball_t> newBallList = new List<ball_t>();

		// Save list items from active save game
		foreach (ball_t ball in m_ballsData)
			newBallList.Add(ball);

		// Add list items from alt save game if not already added
		foreach (ball_t altBall in alt.m_ballsData)
		{
			bool found = false;
			foreach (ball_t ball in newBallList)
			{
				if (altBall.ballMetaId == ball.ballMetaId)
				{
					found = true;
					break;
				}
			}
			if (!found)
				newBallList.Add(altBall);
		}

		// Update upgrade levels with higher ones
		foreach (ball_t ball in newBallList)
		{
			// Each entry takes the higher of its own value and the other save's. For entries taken
			// from the other save, this compares the object with itself and leaves it unchanged.
			foreach (ball_t altBall in alt.m_ballsData)
			{
				if (ball.ballMetaId == altBall.ballMetaId)
				{
					// E.g. index 2 here and 4 in the other save give 4. An id present only here
					// keeps its value.
					ball.upgradeLevelIndex = Mathf.Max(ball.upgradeLevelIndex, altBall.upgradeLevelIndex);
					break;
				}
			}
		}

		// Replaces the list, so this save now holds the merged set.
		m_ballsData = newBallList;
	}

	/// <summary>
	/// The same union and maximum as mergeBalls, applied to skills.
	/// </summary>
	private void mergeSkills(SaveGame alt)
	{
		List<skill_t> newSkillList = new List<skill_t>();

		// Save list items from active save game
		foreach (skill_t skill in m_skillsData)
			newSkillList.Add(skill);

		// Add list items from alt save game if not already added
		foreach (skill_t altSkill in alt.m_skillsData)
		{
			bool found = false;
			foreach (skill_t skill in newSkillList)
			{
				if (altSkill.skillMetaId == skill.skillMetaId)
				{
					found = true;
					break;
				}
			}
			if (!found)
				newSkillList.Add(altSkill);
		}

		// Update upgrade levels with higher ones
		foreach (skill_t skill in newSkillList)
		{
			foreach (skill_t altSkill in alt.m_skillsData)
			{
				if (skill.skillMetaId == altSkill.skillMetaId)
				{
					skill.upgradeLevelIndex = Mathf.Max(skill.upgradeLevelIndex, altSkill.upgradeLevelIndex);
					break;
				}
			}
		}

		m_skillsData = newSkillList;
	}

	/// <summary>
	/// The same as mergeBalls, applied to paddles.
	/// </summary>
	private void mergePaddles(SaveGame alt)
	{
		List<paddle_t> newPaddleList = new List<paddle_t>();

		// Save list items from active save game
		foreach (paddle_t paddle in m_paddlesData)
			newPaddleList.Add(paddle);

		// Add list items from alt save game if not already added
		foreach (paddle_t altPaddle in alt.m_paddlesData)
		{
			bool found = false;
			foreach (paddle_t paddle in newPaddleList)
			{
				if (altPaddle.paddleMetaId == paddle.paddleMetaId)
				{
					found = true;
					break;
				}
			}
			if (!found)
				newPaddleList.Add(altPaddle);
		}

		// Update upgrade levels with higher ones
		foreach (paddle_t paddle in newPaddleList)
		{
			foreach (paddle_t altPaddle in alt.m_paddlesData)
			{
				if (paddle.paddleMetaId == altPaddle.paddleMetaId)
				{
					paddle.upgradeLevelIndex = Mathf.Max(paddle.upgradeLevelIndex, altPaddle.upgradeLevelIndex);
					break;
				}
			}
		}

		m_paddlesData = newPaddleList;
	}

	/// <summary>
	/// The same union as mergeBalls, with stars taking the higher count, e.g. 1 and 3 give 3.
	/// </summary>
	private void mergeLevels(SaveGame alt)
	{
		List<level_t> newLevelsList = new List<level_t>();

		// Save list items from active save game
		foreach (level_t level in m_levelsData)
			newLevelsList.Add(level);

		// Add list items from alt save game if not already added
		foreach (level_t altLevel in alt.m_levelsData)
		{
			bool found = false;
			foreach (level_t level in newLevelsList)
			{
				if (altLevel.levelMetaId == level.levelMetaId)
				{
					found = true;
					break;
				}
			}
			if (!found)
				newLevelsList.Add(altLevel);
		}

		// Update stars' levels with higher ones
		foreach (level_t level in newLevelsList)
		{
			foreach (level_t altLevel in alt.m_levelsData)
			{
				if (level.levelMetaId == altLevel.levelMetaId)
				{
					level.stars = Mathf.Max(level.stars, altLevel.stars);
					break;
				}
			}
		}

		m_levelsData = newLevelsList;
	}

	/// <summary>
	/// The same union, with lastUnlockedLevelMetaId taking the higher id.
	/// </summary>
	private void mergeChapters(SaveGame alt)
	{
		List<chapter_t> newChaptersList = new List<chapter_t>();

		// Save list items from active save game
		foreach (chapter_t chapter in m_chaptersData)
			newChaptersList.Add(chapter);

		// Add list items from alt save game if not already added
		foreach (chapter_t altChapter in alt.m_chaptersData)
		{
			bool found = false;
			foreach (chapter_t chapter in newChaptersList)
			{
				if (altChapter.chapterMetaId == chapter.chapterMetaId)
				{
					found = true;
					break;
				}
			}
			if (!found)
				newChaptersList.Add(altChapter);
		}

		// Update attributes' values with higher ones
		foreach (chapter_t chapter in newChaptersList)
		{
			foreach (chapter_t altChapter in alt.m_chaptersData)
			{
				if (chapter.chapterMetaId == altChapter.chapterMetaId)
				{
					chapter.lastUnlockedLevelMetaId = Mathf.Max(chapter.lastUnlockedLevelMetaId, altChapter.lastUnlockedLevelMetaId);
					// introPlayed ends true if either save has it true.
					chapter.introPlayed = (chapter.introPlayed == true) ? chapter.introPlayed : altChapter.introPlayed;
					break;
				}
			}
		}

		m_chaptersData = newChaptersList;
	}

	/// <summary>
	/// Merges only the lists: this save's m_selectedChapterId and m_isDirty are left as they are.
	/// Entries appended from the other save are the same objects in both saves.
	/// </summary>
	public void merge(SaveGame alt)
	{
		// Each merge touches only its own list, so their order does not change the result.
		mergeBalls(alt);
		mergeSkills(alt);
		mergePaddles(alt);
		mergeLevels(alt);
		mergeChapters(alt);
	}

}
