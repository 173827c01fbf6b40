// Stand-in for GAF (Flash animations in Unity): a plain movie clip that records the frame it plays.
using UnityEngine;

namespace GAF.Core
{
    public class GAFMovieClip : MonoBehaviour
    {
        public uint currentFrame;
        public bool isPlaying;

        public void gotoAndPlay(uint frameNumber)
        {
            currentFrame = frameNumber;
            isPlaying = true;
        }
    }
}
