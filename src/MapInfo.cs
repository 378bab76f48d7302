/*
 * Builds and caches the map's chapter and level model from session metadata. Each refresh re-reads
 * save data on the same cached objects to mark completed levels, the next playable level, the
 * player marker and a blocked next level. Missing chapter and level saves are created as they are
 * met. Map and MapPage read the flags set here to choose prefabs and tap behaviour.
 */
using System.Collections.Generic;
using UnityEngine;




public class MapInfo 
{
    public static MapInfo   sharedMapInfo   = new MapInfo();

    /// <summary>
    /// Per-level view state. stars stays -1 until refresh copies it from a completed level's save.
    /// </summary>
    public class LevelInfo
    {
        public ChapterInfo  chapterInfoRef              = null;
        public LevelMeta    levelMeta                   = null;
        public SaveGame.level_t  levelSave                   = null;
        public bool         needsPositionIndicator      = false;
        public bool         needsBlockIndicator         = false;
        public bool         needsStars                  = false;
        public bool         isPlayable                  = false;
        public int          stars                       = -1;
    }

    public class ChapterInfo
    {
        public ChapterMeta      chapterMeta         = null;
        public SaveGame.chapter_t    chapterSaveGame     = null;
        public LevelInfo[]      levelsInfo          = null;
    }

    /// <summary>
    /// The list serves IndexOf and Count in refresh; the array backs chaptersInfo. Both are set
    /// together once.
    /// </summary>
    private List< ChapterInfo >			m_chaptersInfoList	= null;
    private ChapterInfo[]				m_chaptersInfo	    = null;

    public void		unblockLevelIfIsPlayableAndIsPossible( LevelInfo li )
    {
        if ( li != null && li.levelMeta != null )
        {
            // Clears the flag only for a playable, flagged level that the session no longer
            // reports as blocked. A null level or null meta is ignored.
            if( li.isPlayable && li.needsBlockIndicator && !Session.sharedSession.isLevelBlocked( li.levelMeta ) )
            {
                li.needsBlockIndicator = false;
            }
        }
    }

    public LevelInfo    refresh()
    {
		List< ChapterInfo >  chaptersInfo  = m_chaptersInfoList;
		// The model is built only on the first call.
		if ( null == chaptersInfo )
		{
			chaptersInfo = new List< ChapterInfo >();

			ChapterMeta[]		allChaptersMeta	= Session.sharedSession.allChaptersMeta;
			for ( int i = 0; i < allChaptersMeta.Length; ++i )
			{
				LevelMeta[]   levelsMeta = Session.sharedSession.levelsMetaForChapter( allChaptersMeta[i] );

				// Keeps at most 10 levels per chapter. Chapters with none are skipped, so list
				// positions can differ from positions in allChaptersMeta.
				int num = Mathf.Min( levelsMeta.Length, 10 );
				if ( num == 0 )
				{
					continue;
				}

				ChapterInfo chapter = new ChapterInfo();
				chapter.chapterMeta     = allChaptersMeta[i];
				chapter.chapterSaveGame      = Session.sharedSession.saveGame.chapterData( chapter.chapterMeta.id );
				if ( chapter.chapterSaveGame == null )
				{
					chapter.chapterSaveGame = Session.sharedSession.saveGame.newChapterData( chapter.chapterMeta.id );
				}
				chapter.levelsInfo      = new LevelInfo[num];

				for ( int j = 0; j < num; ++j )
				{
					LevelInfo levelInfo = new LevelInfo();
					levelInfo.levelMeta        = levelsMeta[j];
					levelInfo.chapterInfoRef   = chapter;

					chapter.levelsInfo[j]  = levelInfo;
				}

				chaptersInfo.Add( chapter );
			}

			m_chaptersInfoList	= chaptersInfo;
			m_chaptersInfo		= chaptersInfo.ToArray();
		}

        LevelInfo   lastCompletedLevelInfo  = null;
        LevelInfo   playableLevelInfo       = null;
        // Walks levels in order. Each completed level becomes lastCompletedLevelInfo, and the
        // first uncompleted level stops both loops.
        foreach( ChapterInfo chapterInfo in chaptersInfo )
        {
            bool    isLastChapter   = false;
            foreach( LevelInfo levelInfo in chapterInfo.levelsInfo )
            {
				SaveGame.level_t     levelSave    = Session.sharedSession.saveGame.levelData( levelInfo.levelMeta.id );
				if ( levelSave == null )
				{
					levelSave = Session.sharedSession.saveGame.newLevelData( levelInfo.levelMeta.id );
				}
                levelInfo.levelSave  = levelSave;

                if ( levelSave.isLevelCompleted() )
                {
                    lastCompletedLevelInfo           = levelInfo;
                    levelInfo.needsStars     = true;
                    levelInfo.isPlayable     = true;

				}
                else
                {
                    isLastChapter       = true;
                    break;
                }

                levelInfo.stars      = levelSave.stars;

            }

            if ( isLastChapter )
            {
                break;
            }
        }

        if ( lastCompletedLevelInfo == null )
        {
            // With nothing completed, the first level of the first chapter is both marker and
            // playable level. This step needs at least one chapter.
            lastCompletedLevelInfo                        = chaptersInfo[0].levelsInfo[0];
            lastCompletedLevelInfo.needsPositionIndicator = true;
            lastCompletedLevelInfo.isPlayable             = true;

			SaveGame.level_t		levelSave    = Session.sharedSession.saveGame.levelData( lastCompletedLevelInfo.levelMeta.id );
			if ( levelSave == null )
			{
				levelSave = Session.sharedSession.saveGame.newLevelData( lastCompletedLevelInfo.levelMeta.id );
			}
			lastCompletedLevelInfo.levelSave  = levelSave;
            playableLevelInfo                             = lastCompletedLevelInfo;
        }
        else
        {
            LevelInfo       nextLevel       = null;
            ChapterInfo     listedChapter   = lastCompletedLevelInfo.chapterInfoRef;

            // For the last level of the final chapter, the marker stays on it. For the last level
            // of any other chapter, the next level is the first level of the following chapter.
            if ( lastCompletedLevelInfo == listedChapter.levelsInfo[listedChapter.levelsInfo.Length - 1] )
            {
                if ( listedChapter == chaptersInfo[chaptersInfo.Count - 1] )
                {
                    lastCompletedLevelInfo.needsPositionIndicator   = true;
                    lastCompletedLevelInfo.isPlayable               = true;
                }
                else
                {
                    ChapterInfo nextChapter = chaptersInfo[chaptersInfo.IndexOf( listedChapter ) + 1];

                    nextLevel               = nextChapter.levelsInfo[0];
                }
            }
            else
            {
                for ( int i = 0; i < listedChapter.levelsInfo.Length - 1; ++i )
                {
                    if ( lastCompletedLevelInfo == listedChapter.levelsInfo[i] )
                    {
                        nextLevel               = listedChapter.levelsInfo[i + 1];
                        break;
                    }
                }
            }

            if ( nextLevel != null )
            {
                // A blocked next level gets the blocker, and the marker stays on the last
                // completed level, which is returned. Otherwise the marker moves to the next
                // level, which becomes playable and is returned.
                if ( Session.sharedSession.isLevelBlocked( nextLevel.levelMeta ) )
                {
                    nextLevel.needsBlockIndicator   = true;
                    lastCompletedLevelInfo.needsPositionIndicator   = true;
                    playableLevelInfo               = lastCompletedLevelInfo;
                }
                else
                {
                    nextLevel.needsPositionIndicator    = true;
                    nextLevel.isPlayable                = true;
                    nextLevel.needsBlockIndicator       = false;
                    lastCompletedLevelInfo.needsPositionIndicator   = false;
                    playableLevelInfo                   = nextLevel;
                }

                // Only when the loop above did not reach it, such as the first level of the next
                // chapter.
                if ( nextLevel.levelSave == null )
                {
                    SaveGame.level_t     levelSave    = Session.sharedSession.saveGame.levelData( nextLevel.levelMeta.id );
                    if ( levelSave == null )
                    {
                        levelSave = Session.sharedSession.saveGame.newLevelData( nextLevel.levelMeta.id );
                    }

                    nextLevel.levelSave    = levelSave;
                }
            }
            else
            {
                playableLevelInfo               = lastCompletedLevelInfo;
            }
        }

        // Both the marker level and the playable level get another chance to be unblocked.
        unblockLevelIfIsPlayableAndIsPossible( lastCompletedLevelInfo );

        if ( playableLevelInfo != null )
        {
            playableLevelInfo.needsPositionIndicator                    = true;

            unblockLevelIfIsPlayableAndIsPossible( playableLevelInfo );
        }

        return playableLevelInfo;
    }

    public ChapterInfo[]        chaptersInfo
    {
        // Null until the first refresh.
        get { return m_chaptersInfo; }
        set { }
    }
}
