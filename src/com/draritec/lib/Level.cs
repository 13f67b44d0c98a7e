using UnityEngine;
using System.Collections.Generic;

namespace com.draritec.lib
{

	// Levels are contained in a Levels object, aka *the* Levels object.
	public class Level
	{
	    #region Public Properties
        public string id { get; set; } // specified by user
        public int idx { get; set; } // assigned/managed by levels object, zero-based index, which the User uses as the current Levels idx
        public int number { get; set; } // cosmetic value for this level, use as you see fit


        public string title { get; set; } // cosmetic title for this level, use as you see fit

        /// <summary>
        /// 
        /// Set to the number of levels beyond this one that is unlocked
        /// by completing this one.
        /// 
        /// Defaults to -1 to unlock the entire remaining catalog.
        /// 
        /// Set this to zero to block all advancement.
        /// 
        /// Set it to a number of levels ahead.
        /// 
        /// </summary>
		public int unlockAhead { get; set; }
        /// <summary>
        /// Locking is one-way: assigning true is ignored, so a level can only be unlocked through
        /// this setter. LoadFromPlayerPrefs writes _locked directly to restore a saved lock.
        /// </summary>
        public bool locked { get { return this._locked; } set { if(value == true) return; this._locked = value; this.dirty = true;} }
        public bool completed { get { return this._completed; } set 
        { 
        
            // Completion is one-way as well; assigning false never clears it.
            if(value == false) return;

            this._completed = true;
            this.locked = false;
            this.dirty = true;

            // Also unlock the next level if it exists.
            if(!isFinalLevel && this.unlockAhead != 0)
                this.next.locked = false;

        } }
        /// <summary>
        /// Only a higher score is kept, and the same rule applies to stars. An equal or lower value
        /// leaves dirty unchanged.
        /// </summary>
        public int score { get { return this._score; } set { if(value<=this._score) return; this._score = value; this.dirty = true;} }
        /// <summary>
        /// Only a lower (faster) time is kept. Because _time starts at float.MaxValue, the first
        /// finite time always replaces it.
        /// </summary>
        public float time { get { return this._time; } set { if(value>=this._time) return; this._time = value; this.dirty = true;} }
        public int stars { get { return this._stars; } set { if(value<=this._stars) return; this._stars = value; this.dirty = true;} }
        public Level next { get { return Levels.Next(this); } }
        public Level prev { get { return Levels.Prev(this); } }
        public bool isFinalLevel { get { return this.idx == Levels.all.Count - 1; } }

        public Level()
        {
            unlockAhead = -1; // default = unlocks entire catalog
        }
        #endregion

        #region Public API
        // Metadata stuff
        public Level SetMeta (string key, string val) 
		{ 
			// Values are stored boxed. An existing key is overwritten even if it held a different
			// type.
			if(!this.metadata.ContainsKey(key)) 
				this.metadata.Add(key, val);

			this.metadata[key] = val;

			return this;
		}

		public Level SetMeta (string key, int val) 
		{ 
			if(!this.metadata.ContainsKey(key)) 
				this.metadata.Add(key, val);

			this.metadata[key] = val;

			return this;
		}

		public Level SetMeta (string key, float val) 
		{ 
			if(!this.metadata.ContainsKey(key)) 
				this.metadata.Add(key, val);

			this.metadata[key] = val;

			return this;
		}

		public Level SetMeta (string key, bool val) 
		{ 
			if(!this.metadata.ContainsKey(key)) 
				this.metadata.Add(key, val);

			this.metadata[key] = val;

			return this;
		}

		public T GetMeta<T> (string key) 
		{
			if(!this.metadata.ContainsKey(key)) return default(T);
			// The unboxing cast needs the exact stored type: an int stored here read back with
			// GetMeta<float> throws InvalidCastException.
			return (T)this.metadata[key];
		}


        //Persistent stats
        public void SetPersistent(string key, string val) { this.dirty = true; PlayerPrefs.SetString(Levels.savePrefix + this.id + "_persistent_" + key, val);}
        /// <summary>
        /// Persistent keys include "_persistent_", which keeps them apart from the progress keys
        /// built from the same prefix and id.
        /// </summary>
        public void SetPersistent(string key, int val) { this.dirty = true; PlayerPrefs.SetInt(Levels.savePrefix + this.id + "_persistent_" + key, val);}
        public void SetPersistent(string key, float val) { this.dirty = true; PlayerPrefs.SetFloat(Levels.savePrefix + this.id + "_persistent_" + key, val);}
        /// <summary>
        /// Bools are stored as 1 or 0, and GetPersistent treats only 1 as true.
        /// </summary>
        public void SetPersistent(string key, bool val) { this.dirty = true; PlayerPrefs.SetInt(Levels.savePrefix + this.id + "_persistent_" + key, (val==true? 1:0));}

        public string GetPersistent(string key, string defaultVal) { return PlayerPrefs.GetString(Levels.savePrefix + this.id + "_persistent_" + key, defaultVal); }
        public int GetPersistent(string key, int defaultVal) { return PlayerPrefs.GetInt(Levels.savePrefix + this.id + "_persistent_" + key, defaultVal); }
        public float GetPersistent(string key, float defaultVal) { return PlayerPrefs.GetFloat(Levels.savePrefix + this.id + "_persistent_" + key, defaultVal); }
        public bool GetPersistent(string key, bool defaultVal) { return PlayerPrefs.GetInt(Levels.savePrefix + this.id + "_persistent_" + key, (defaultVal == true ? 1 : 0)) == 1; }


        // Save/Load stuff
        public void SaveToPlayerPrefs() { this.SaveToPlayerPrefs(true); }
		public void SaveToPlayerPrefs(bool saveNow) 
		{ 

            // if we aren't dirty, why freaking bother? we've been saved.
            if(this.dirty == false) return;

			// changes to these MAY have occurred
			PlayerPrefs.SetInt(Levels.savePrefix + this.id + "locked", (this.locked ? 1 : 0));
			// Keys are savePrefix + id + field name with no separator, so id must stay stable for
			// saved progress to be found.
			PlayerPrefs.SetInt(Levels.savePrefix + this.id + "completed", (this.completed ? 1 : 0));
			PlayerPrefs.SetInt(Levels.savePrefix + this.id + "score", this.score);
			PlayerPrefs.SetFloat(Levels.savePrefix + this.id + "time", this.time);
			PlayerPrefs.SetInt(Levels.savePrefix + this.id + "stars", this.stars);

			// Only reflect changes in long-term memory if we demand it, we do this to reduce how many times we hit PlayerPrefs
			if(saveNow)
            {
                // With saveNow false, nothing is flushed and no event is sent, yet dirty is still
                // cleared below. Such callers must flush PlayerPrefs themselves.
                PlayerPrefs.Save();
                Events.Send("levels_progress_changed");
            }

            this.dirty = false;

		}

		public void LoadFromPlayerPrefs() 
		{

            var didLoadEverything = true;

            if (!PlayerPrefs.HasKey(Levels.savePrefix + this.id + "locked"))
                didLoadEverything = false;
		    else
            	this._locked = PlayerPrefs.GetInt(Levels.savePrefix + this.id + "locked") == 1;

		   
            if (!PlayerPrefs.HasKey(Levels.savePrefix + this.id + "completed"))
                didLoadEverything = false;
            else
                this._completed = PlayerPrefs.GetInt(Levels.savePrefix + this.id + "completed") == 1;

			
            if (!PlayerPrefs.HasKey(Levels.savePrefix + this.id + "score"))
                didLoadEverything = false;
            else
                this._score = PlayerPrefs.GetInt(Levels.savePrefix + this.id + "score");

            
            if (!PlayerPrefs.HasKey(Levels.savePrefix + this.id + "stars"))
                didLoadEverything = false;
            else
                this._stars = PlayerPrefs.GetInt(Levels.savePrefix + this.id + "stars");

            if(!PlayerPrefs.HasKey(Levels.savePrefix + this.id + "time"))
                didLoadEverything = false;
            else
                this._time = PlayerPrefs.GetFloat(Levels.savePrefix + this.id + "time");

            // dirty is cleared only if all five keys existed. A level without full saved data
            // therefore gets written on the next save.
            if(didLoadEverything == true)
                this.dirty = false;
		}
        #endregion

        #region "Private" stuff
        // "read-only" (kind of)
        private bool _locked = true;
        private bool _completed = false;
        private int _score = 0;
        private int _stars = 0;
        private float _time = float.MaxValue;  // Default = float.MaxValue ( so that our '<' operator comparison is true by default)

        // keep track of changed'ness
        private bool dirty = true;

        Dictionary<string, object> metadata = new Dictionary<string, object>();
        #endregion

    }

}
