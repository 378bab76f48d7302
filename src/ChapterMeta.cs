/*
 * Holds one chapter's id, position, name, character, cutscene flag and cutscene id read from a
 * Dictionary, plus an index supplied by the caller through the two-argument deserialize. serialize
 * is a stub returning null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChapterMeta : ISerializable
{
    public const int kMaximumLevelsNum = 10;

    
    public const string kId= "id";
    public const string kPos = "pos";
    public const string kName = "name";
    public const string kCharacter = "character";
    public const string kCutscene = "cutscene";
    public const string kCutsceneId = "cutscene_id";

    
    int m_id;
    /// <summary>
    /// Not read from the Dictionary; only the overload taking _index sets it, and otherwise it
    /// stays 0.
    /// </summary>
    int m_index;
    int m_pos;
    string m_name = string.Empty;
    string m_character = string.Empty;
    bool m_cutscene;
    int m_cutsceneId;

    
    public int id { get { return m_id;} }
    public int index { get { return m_index;} }
    public int pos { get { return m_pos; } }
    public string name { get { return m_name; } }
    public string character { get { return m_character; } }
    public bool cutscene { get { return m_cutscene; } }
    public int cutsceneId { get { return m_cutsceneId; } }


    public ChapterMeta() {}
    
    public Dictionary serialize() { return null; }
    public void deserialize(Dictionary dict)
    {
        m_id = dict.intValueForKey(ChapterMeta.kId, 0);
        m_pos = dict.intValueForKey(ChapterMeta.kPos, 0);
        m_name = dict.stringValueForKey(ChapterMeta.kName, null);
        m_character = dict.stringValueForKey(ChapterMeta.kCharacter, null);
        // Any nonzero integer under cutscene makes this true.
        m_cutscene = 0 == dict.intValueForKey(kCutscene, 0) ? false : true;
        m_cutsceneId = dict.intValueForKey(kCutsceneId, 0);
    }

    public void deserialize(Dictionary dict, int _index)
    {
        m_index = _index;
        deserialize(dict);
    }
}
