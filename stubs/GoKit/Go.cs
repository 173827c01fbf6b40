// Stand-in for GoKit (tweening): tweens of public properties found by name, advanced each frame of the
// engine loop by a hidden updater, ending exactly on their target values. Only absolute tweens (the
// game never asks for relative ones).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace GoKit
{
    public class Go : MonoBehaviour
    {
        static Go updater;
        static readonly List<GoTween> tweens = new List<GoTween>();

        public static GoTween to(object target, float duration, GoTweenConfig config)
        {
            if (!updater)
            {
                tweens.Clear();
                GameObject go = new GameObject("GoKit");
                DontDestroyOnLoad(go);
                updater = go.AddComponent<Go>();
            }
            GoTween tween = new GoTween(target, duration, config);
            tweens.Add(tween);
            return tween;
        }

        void Update()
        {
            foreach (GoTween tween in tweens.ToArray())
                if (tween.Step(Time.deltaTime))
                    tweens.Remove(tween);
        }
    }

    public class GoTweenConfig
    {
        internal readonly List<KeyValuePair<string, object>> properties = new List<KeyValuePair<string, object>>();

        public GoTweenConfig intProp(string propertyName, int endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
        public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
        internal GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative) { return Add(propertyName, endValue, isRelative); }

        GoTweenConfig Add(string name, object end, bool isRelative)
        {
            // The isRelative flag is ignored, so the end value is always reached as given, unlike
            // GoKit, which adds it to the start value.
            properties.Add(new KeyValuePair<string, object>(name, end));
            return this;
        }
    }

    public class AbstractGoTween
    {
        protected Action<AbstractGoTween> onUpdate, onComplete;
        public AbstractGoTween setOnUpdateHandler(Action<AbstractGoTween> onUpdate) { this.onUpdate = onUpdate; return this; }
        public AbstractGoTween setOnCompleteHandler(Action<AbstractGoTween> onComplete) { this.onComplete = onComplete; return this; }
    }

    public class GoTween : AbstractGoTween
    {
        readonly object target;
        readonly float duration;
        float elapsed;
        readonly PropertyInfo[] props;
        readonly object[] from, to;

        internal GoTween(object target, float duration, GoTweenConfig config)
        {
            this.target = target;
            this.duration = duration;
            int n = config.properties.Count;
            props = new PropertyInfo[n];
            from = new object[n];
            to = new object[n];
            for (int i = 0; i < n; i++)
            {
                props[i] = target.GetType().GetProperty(config.properties[i].Key, BindingFlags.Instance | BindingFlags.Public);
                from[i] = props[i].GetValue(target);
                to[i] = config.properties[i].Value;
            }
        }

        /// <summary>True when done, or when its target was destroyed.</summary>
        internal bool Step(float dt)
        {
            if (target is UnityEngine.Object o && !o)
                return true;
            elapsed += dt;
            float t = duration <= 0 ? 1f : Math.Min(1f, elapsed / duration);
            for (int i = 0; i < props.Length; i++)
                props[i].SetValue(target, Lerp(from[i], to[i], t));
            onUpdate?.Invoke(this);
            if (t < 1f)
                return false;
            onComplete?.Invoke(this);
            return true;
        }

        static object Lerp(object a, object b, float t)
        {
            if (a is int ia) return (int)Math.Round(ia + ((int)b - ia) * t);
            if (a is float fa) return Mathf.Lerp(fa, (float)b, t);
            return Vector3.Lerp((Vector3)a, (Vector3)b, t);
        }
    }

    public static class GoKitTweenExtensions
    {
        public static GoTween scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false) { return Go.to(self, duration, new GoTweenConfig().vector3Prop("localScale", endValue, isRelative)); }
        public static GoTween scaleTo(this Transform self, float duration, float endValue, bool isRelative = false) { return self.scaleTo(duration, new Vector3(endValue, endValue, endValue), isRelative); }
        public static GoTween localPositionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false) { return Go.to(self, duration, new GoTweenConfig().vector3Prop("localPosition", endValue, isRelative)); }
        public static GoTween eulerAnglesTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false) { return Go.to(self, duration, new GoTweenConfig().vector3Prop("localEulerAngles", endValue, isRelative)); }
    }
}
