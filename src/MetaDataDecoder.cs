/*
 * Static helpers that turn server dictionaries into meta objects. Single-object decoders return
 * null for null input; otherwise they construct a fresh meta and deserialize it. List decoders
 * read the "list" entry, cast each element to a Dictionary and deserialize it into its own object.
 * A null input or a missing or empty list gives null rather than an empty array. Skill and powerup
 * decoding then drops fixed ids, and IAP items are sorted by currency before return.
 */
using UnityEngine;
using System.Collections.Generic;

public class MetaDataDecoder {

	public static UserMeta decodeUserMeta(Dictionary dict){
		if (dict == null)
			return null;
		
		UserMeta meta = new UserMeta();
		meta.deserialize(dict);
		return meta;
	}
	
	public static UserStatusMeta decodeUserStatusMeta(Dictionary dict){
		if (dict == null)
			return null;
		
		UserStatusMeta meta = new UserStatusMeta();
		meta.deserialize(dict);
		return meta;
	}

	public static GlobalSettingsMeta decodeGlobalSettingsMeta(Dictionary dict){
		if (dict == null)
			return null;
		
		GlobalSettingsMeta meta = new GlobalSettingsMeta();
		meta.deserialize(dict);
		return meta;
	}
	
	public static BrickMeta[] decodeBricksMeta(Dictionary dict){
		if (dict == null)
			return null;

		// A list element that is not a Dictionary makes the cast below throw.
		List objList = dict.listForKey("list", null);
		if(objList != null && objList.Count > 0){
			BrickMeta[] metaArray = new BrickMeta[objList.Count];
			// counter starts at -1 and is pre-incremented, so items fill the array from index 0 in
			// list order.
			int counter = -1;

			foreach (object obj in objList) {
				BrickMeta meta = new BrickMeta();
				meta.deserialize( (Dictionary)obj );
				metaArray[++counter] = meta;
			}
			
			return metaArray;
		}
		return null;
	}
	
	public static BallMeta[] decodeBallsMeta(Dictionary dict){
		if (dict == null)
			return null;
		
		List objList = dict.listForKey("list", null);
		if(objList != null && objList.Count > 0){
			BallMeta[] metaArray = new BallMeta[objList.Count];
			int counter = -1;
			
			foreach (object obj in objList) {
				BallMeta meta = new BallMeta();
				meta.deserialize( (Dictionary)obj );
				metaArray[++counter] = meta;
			}
			
			return metaArray;
		}
		return null;
	}
	
	public static SkillMeta[] decodeSkillsMeta(Dictionary dict){
		if (dict == null)
			return null;
		
		List objList = dict.listForKey("list", null);
		if(objList != null && objList.Count > 0){
			SkillMeta[] rawMetaArray = new SkillMeta[objList.Count];
			int counter = -1;
			
			foreach (object obj in objList) {
				SkillMeta meta = new SkillMeta();
				meta.deserialize( (Dictionary)obj );
				rawMetaArray[++counter] = meta;
			}

			System.Collections.Generic.List<SkillMeta> filteredList = new System.Collections.Generic.List<SkillMeta>();
			foreach(var item in rawMetaArray){
				// Entries with id 9 are dropped, so the result can be shorter than the list, and
				// it is an empty array (not null) when every entry has that id.
				if(item.id == 9)
					continue;
				filteredList.Add(item);
			}

			return filteredList.ToArray();
		}
		return null;
	}
	
	public static PowerupMeta[] decodePowerupsMeta(Dictionary dict){
		if (dict == null)
			return null;
		
		List objList = dict.listForKey("list", null);
		if(objList != null && objList.Count > 0){
			PowerupMeta[] rawMetaArray = new PowerupMeta[objList.Count];
			int counter = -1;
			
			foreach (object obj in objList) {
				PowerupMeta meta = new PowerupMeta();
				meta.deserialize( (Dictionary)obj );
				rawMetaArray[++counter] = meta;
			}

			System.Collections.Generic.List<PowerupMeta> filteredList = new System.Collections.Generic.List<PowerupMeta>();
			foreach(var item in rawMetaArray){
				// Ids 6 and 14 are dropped in the same way.
				if(item.id == 6 || item.id == 14)
					continue;
				filteredList.Add(item);
			}
			
			return filteredList.ToArray();
		}
		return null;
	}

	public static ChapterMeta[] decodeChaptersMeta(Dictionary dict){
		if (dict == null)
			return null;
		
		List objList = dict.listForKey("list", null);
		if(objList != null && objList.Count > 0){
			ChapterMeta[] metaArray = new ChapterMeta[objList.Count];
			int counter = -1;
			
			foreach (object obj in objList) {
				ChapterMeta meta = new ChapterMeta();
				// Each chapter also receives its 0-based list position; the pre-increment inside
				// the call gives the first chapter 0.
				meta.deserialize( (Dictionary)obj, ++counter );
				metaArray[counter] = meta;
			}
			
			return metaArray;
		}
		return null;
	}

	public static LevelMeta[] decodeLevelsMeta(Dictionary dict){
		if (dict == null)
			return null;

		List objList = dict.listForKey("list", null);
		if(objList != null && objList.Count > 0){
			LevelMeta[] metaArray = new LevelMeta[objList.Count];
			int counter = -1;
			
			foreach (object obj in objList) {
				LevelMeta meta = new LevelMeta();
				meta.deserialize( (Dictionary)obj );
				metaArray[++counter] = meta;
			}
			
			return metaArray;
		}
		return null;
	}

	public static LevelMeta decodeDefaultBaseLevelMeta(Dictionary dict){
		if (dict == null)
			return null;
		
		// The default base level sits one step down, under "level"; a missing entry yields null.
		Dictionary levelDict = dict.dictionaryForKey("level", null);
		if (levelDict == null)
			return null;

		LevelMeta meta = new LevelMeta();
		meta.deserialize(levelDict);
		
		return meta;
	}

	public static IAPItemMeta[] decodeIAPItemsMeta(Dictionary dict){
		if (dict == null)
			return null;
		
		List objList = dict.listForKey("list", null);
		if(objList != null && objList.Count > 0){
			IAPItemMeta[] metaArray = new IAPItemMeta[objList.Count];
			int counter = -1;
			
			foreach (object obj in objList) {
				IAPItemMeta meta = new IAPItemMeta();
				meta.deserialize( (Dictionary)obj );
				metaArray[++counter] = meta;
			}

			//Sort by currency.
			for(int i=0;i<metaArray.Length-1;++i){
				// Exchange sort, ascending by currency, in place. Example: currencies 3,1,2 become
				// 1,3,2 when i is 0, then 1,2,3 when i is 1. The strict comparison never swaps two
				// equal currencies directly, though earlier swaps can still change their relative
				// order.
				for(int j=i+1;j<metaArray.Length;++j){
					if(metaArray[i].currency > metaArray[j].currency){
						IAPItemMeta swapMeta = metaArray[i];
						metaArray[i] = metaArray[j];
						metaArray[j] = swapMeta;
					}
				}
			}

			return metaArray;
		}
		return null;
	}

	public static PaddleMeta[] decodePaddlesMeta(Dictionary dict){
		if (dict == null)
			return null;
		
		List objList = dict.listForKey("list", null);
		if(objList != null && objList.Count > 0){
			PaddleMeta[] metaArray = new PaddleMeta[objList.Count];
			int counter = -1;
			
			foreach (object obj in objList) {
				PaddleMeta meta = new PaddleMeta();
				meta.deserialize( (Dictionary)obj );
				metaArray[++counter] = meta;
			}		
			return metaArray;
		}
		return null;
	}
}
