// Stand-in for UnityEngine.Video: a player that keeps its clip's time on game time and fires
// loopPointReached when a clip plays to its length. Shows nothing. Not Unity's code.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; set; } = 2.0;
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        public VideoClip clip;
        public bool isLooping;
        public double time;
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Play() { isPlaying = true; isPaused = false; }
        public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
        public void Stop() { isPlaying = false; isPaused = false; time = 0; }

        private void Update()
        {
            if (!isPlaying || clip == null) return;
            time += Time.deltaTime;
            if (time < clip.length) return;
            time = isLooping ? time - clip.length : clip.length;
            if (!isLooping) isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
