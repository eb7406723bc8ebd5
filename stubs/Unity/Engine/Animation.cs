// Stand-in for UnityEngine.Animation (legacy animation component, Unity engine): nothing is animated; Play records the clip name.
namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
        private string m_LastPlayedClip;
        private bool m_IsPlaying;

        // Not Unity: name of the clip last passed to Play, for hosts and tests.
        public string lastPlayedClip
        {
            get { return m_LastPlayedClip; }
        }

        public bool isPlaying
        {
            get { return m_IsPlaying; }
        }

        public bool Play(string animation)
        {
            m_LastPlayedClip = animation;
            m_IsPlaying = true;
            return true;
        }

        public void Stop()
        {
            m_IsPlaying = false;
        }
    }
}
