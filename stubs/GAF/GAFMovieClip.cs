// Stand-in for GAF (Flash animations in Unity): a plain movie clip; nothing is drawn here.
using UnityEngine;

namespace GAF.Core
{
    public class GAFMovieClip : MonoBehaviour
    {
        public void gotoAndPlay(uint frameNumber) { }
    }
}
