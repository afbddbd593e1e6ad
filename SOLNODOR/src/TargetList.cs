/*
 * Holds targets keyed by UID. Update inserts unknown targets and, for known ones, refreshes tail,
 * sensors and position on the stored object; Parse rebuilds the whole set from a JSON array and
 * reports the resulting keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace SOLNODOR
{
    public class TargetList : Dictionary<string, Target>
    {
        public TargetList() { }

        internal bool Update(Target track)
        {
            try
            {
                Target tmp_track;
                // A known UID keeps its first object, so creation time, speed and type stay as
                // first parsed.
                if (!TryGetValue(track.UID, out tmp_track))
                {
                    Add(track.UID, track);
                }
                else
                {
                    this[track.UID].Update(track);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal bool RemoveTrack(string uid)
        {
            try
            {
                return Remove(uid);
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal void Parse(dynamic json, out List<string> activeTargets)
        {
            try
            {
                Clear();
                // Targets that fail to parse are null and skipped; a duplicate UID throws, leaving
                // activeTargets null with earlier entries kept.
                foreach (dynamic item in json)
                {
                    Target target;
                    Target.Parse(item, out target);
                    if (target != null)
                    {
                        this.Add(target.UID, target);
                    }
                    
                }
                activeTargets = Keys.ToList();
            }
            catch (Exception)
            {
                activeTargets = null;
            }

        }
        internal void ClearAll()
        {
            // Keys are copied first, since removing during enumeration would throw.
            var currentTracks = new List<string>(Keys);
            foreach (string uid in currentTracks)
            {
                RemoveTrack(uid);
            }
        }


    }
}
