// Stand-in for the Spine runtime (spine-csharp): skeletons without real bones or meshes; animation state only tracks names and raises Complete.
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        private readonly string name;

        public Animation(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }

    public class Bone
    {
        private readonly string name;

        public Bone(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }

    public class Skeleton
    {
        private readonly Dictionary<string, Bone> bones = new Dictionary<string, Bone>();
        /// <summary>
        /// Empty here; spine-csharp applies the skin and throws ArgumentException when the data has
        /// no skin of that name.
        /// </summary>
        public void SetSkin(string skinName)
        {
        }

        public void SetSlotsToSetupPose()
        {
        }

        // The skeleton data is not built here, so every bone the game asks for is taken to exist.
        public Bone FindBone(string boneName)
        {
            if (string.IsNullOrEmpty(boneName))
            {
                return null;
            }
            Bone bone;
            if (!bones.TryGetValue(boneName, out bone))
            {
                bone = new Bone(boneName);
                bones.Add(boneName, bone);
            }
            return bone;
        }
    }

    public class TrackEntry
    {
        private readonly Animation animation;
        private readonly bool loop;
        internal bool completed;

        public TrackEntry(Animation animation, bool loop)
        {
            this.animation = animation;
            this.loop = loop;
        }

        public Animation Animation
        {
            get { return animation; }
        }

        public bool Loop
        {
            get { return loop; }
        }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public event TrackEntryDelegate Complete;

        /// <summary>
        /// Any name is accepted; spine-csharp throws ArgumentException for an animation missing
        /// from the skeleton data.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            while (tracks.Count <= trackIndex)
            {
                tracks.Add(null);
            }
            TrackEntry entry = new TrackEntry(new Animation(animationName), loop);
            tracks[trackIndex] = entry;
            return entry;
        }

        public void ClearTracks()
        {
            tracks.Clear();
        }

        // Animations take no time here: a non-looping animation completes on the first update after it was set.
        public void Update(float delta)
        {
            List<TrackEntry> finished = new List<TrackEntry>();
            foreach (TrackEntry entry in tracks)
            {
                // Looping entries never raise Complete here; spine-csharp raises it at each loop's
                // end.
                if (entry != null && !entry.Loop && !entry.completed)
                {
                    entry.completed = true;
                    finished.Add(entry);
                }
            }

            foreach (TrackEntry entry in finished)
            {
                if (Complete != null)
                {
                    Complete(entry);
                }
            }
        }
    }
}
