// Stand-in for DOTween (DG.Tweening): the DO* shortcut extensions on Unity components the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only two rotate modes exist in this stub, whereas DOTween also has Fast and WorldAxisAdd.
    /// </summary>
    public enum RotateMode { FastBeyond360, LocalAxisAdd }
    public enum PathType { Linear, CatmullRom }
    // The path mode only matters for look-ahead orientation, which the game does not use.
    public enum PathMode { Full3D, TopDown2D }

    public struct Color2
    {
        public Color ca, cb;
        public Color2(Color ca, Color cb) { this.ca = ca; this.cb = cb; }
    }

    public static class ShortcutExtensions
    {
        static Tweener Make(UnityEngine.Object target, float duration, Func<bool, Action<float>> factory)
        {
            Tweener t = new Tweener(target, duration, factory);
            DOTween.Manager.Add(t);
            return t;
        }

        static Vector3 Lerp(Vector3 a, Vector3 b, float p) { return a + (b - a) * p; }
        static float Lerp(float a, float b, float p) { return a + (b - a) * p; }

        // Component: control of the tweens whose target is this component.
        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
        /// <summary>
        /// DOPause and DOPlay return nothing in this stub, whereas DOTween's versions return the
        /// number of tweens they paused or played.
        /// </summary>
        public static void DOPause(this Component target) { DOTween.SetPlaying(target, false); }
        public static void DOPlay(this Component target) { DOTween.SetPlaying(target, true); }

        // Transform
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration)
        {
            return Make(t, duration, rel => { Vector3 a = t.localPosition, b = rel ? a + endValue : endValue; return p => t.localPosition = Lerp(a, b, p); });
        }

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration)
        {
            return Make(t, duration, rel =>
            {
                float a = t.localPosition.y, b = rel ? a + endValue : endValue;
                return p => { Vector3 v = t.localPosition; v.y = Lerp(a, b, p); t.localPosition = v; };
            });
        }

        public static Tweener DOMoveX(this Transform t, float endValue, float duration)
        {
            return Make(t, duration, rel =>
            {
                float a = t.position.x, b = rel ? a + endValue : endValue;
                return p => { Vector3 v = t.position; v.x = Lerp(a, b, p); t.position = v; };
            });
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return Make(t, duration, rel => { Vector3 a = t.localScale, b = rel ? a + endValue : endValue; return p => t.localScale = Lerp(a, b, p); });
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform t, float endValue, float duration)
        {
            return Make(t, duration, rel =>
            {
                float a = t.localScale.x, b = rel ? a + endValue : endValue;
                return p => { Vector3 v = t.localScale; v.x = Lerp(a, b, p); t.localScale = v; };
            });
        }

        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
        {
            return Make(t, duration, rel =>
            {
                float a = t.localScale.y, b = rel ? a + endValue : endValue;
                return p => { Vector3 v = t.localScale; v.y = Lerp(a, b, p); t.localScale = v; };
            });
        }

        // FastBeyond360 turns the world euler angles to endValue, past 360 if asked; LocalAxisAdd adds endValue around the local axes.
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode)
        {
            return Make(t, duration, rel =>
            {
                if (mode == RotateMode.LocalAxisAdd)
                {
                    Quaternion q = t.localRotation;
                    return p => t.localRotation = q * Quaternion.Euler(endValue * p);
                }
                Vector3 a = t.eulerAngles, b = rel ? a + endValue : endValue;
                return p => t.rotation = Quaternion.Euler(Lerp(a, b, p));
            });
        }

        // Moves through the waypoints from the current local position at constant speed.
        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution = 10)
        {
            return Make(t, duration, rel =>
            {
                List<Vector3> pts = new List<Vector3> { t.localPosition };
                pts.AddRange(path);
                List<Vector3> line = Polyline(pts, pathType == PathType.CatmullRom ? Math.Max(1, resolution) : 1);
                float[] len = new float[line.Count];
                for (int i = 1; i < line.Count; i++) len[i] = len[i - 1] + (line[i] - line[i - 1]).magnitude;
                return p => t.localPosition = PointAt(line, len, p);
            });
        }

        static List<Vector3> Polyline(List<Vector3> pts, int steps)
        {
            List<Vector3> line = new List<Vector3> { pts[0] };
            for (int i = 0; i < pts.Count - 1; i++)
            {
                Vector3 p0 = pts[Math.Max(0, i - 1)], p1 = pts[i], p2 = pts[i + 1], p3 = pts[Math.Min(pts.Count - 1, i + 2)];
                for (int s = 1; s <= steps; s++)
                {
                    float u = (float)s / steps, u2 = u * u, u3 = u2 * u;
                    line.Add(steps == 1 ? p2 : 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3));
                }
            }
            return line;
        }

        static Vector3 PointAt(List<Vector3> line, float[] len, float p)
        {
            float total = len[len.Length - 1];
            if (line.Count == 1 || total <= 0f) return line[line.Count - 1];
            float d = Mathf.Clamp01(p) * total;
            int i = 1;
            while (i < line.Count - 1 && len[i] < d) i++;
            float seg = len[i] - len[i - 1];
            return seg <= 0f ? line[i] : Lerp(line[i - 1], line[i], (d - len[i - 1]) / seg);
        }

        // numJumps arcs of height jumpPower while moving to endValue.
        public static Tweener DOLocalJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            // DOTween returns a Sequence from DOLocalJump, but this stub makes one Tweener, so its
            // ease (OutQuad unless set) warps the whole progress p, the jump arcs included.
            return Make(t, duration, rel =>
            {
                Vector3 a = t.localPosition, b = rel ? a + endValue : endValue;
                int n = Math.Max(1, numJumps);
                return p =>
                {
                    float s = Mathf.Clamp01(p) * n * 2f;
                    int k = Math.Min((int)s, n * 2);
                    float u = k % 2 == 0 ? s - k : 1f - (s - k);
                    Vector3 v = Lerp(a, b, p);
                    v.y += jumpPower * (1f - (1f - u) * (1f - u));
                    t.localPosition = v;
                };
            });
        }

        /// <summary>
        /// With this fixed seed, every run of this stub draws the same shake directions, unlike
        /// DOTween, whose shakes vary from run to run.
        /// </summary>
        static readonly System.Random shakeRandom = new System.Random(1);

        // Jitters the local position in x/y with a strength that fades to zero, then returns it to the start.
        public static Tweener DOShakePosition(this Transform t, float duration, float strength, int vibrato)
        {
            Tweener tw = Make(t, duration, rel =>
            {
                Vector3 a = t.localPosition;
                int n = Math.Max(2, (int)Math.Round(vibrato * duration));
                Vector3[] offs = new Vector3[n + 1];
                for (int i = 1; i < n; i++)
                {
                    double ang = shakeRandom.NextDouble() * Math.PI * 2;
                    float f = strength * (1f - (float)i / n);
                    offs[i] = new Vector3((float)Math.Cos(ang) * f, (float)Math.Sin(ang) * f, 0f);
                }
                return p =>
                {
                    float s = Mathf.Clamp01(p) * n;
                    int i = Math.Min((int)s, n - 1);
                    t.localPosition = a + Lerp(offs[i], offs[i + 1], s - i);
                };
            });
            tw.ease = Ease.Linear;
            return tw;
        }

        // UI (Image, RawImage, Text, TextMeshProUGUI)
        public static Tweener DOFade(this Graphic g, float endValue, float duration)
        {
            return Make(g, duration, rel =>
            {
                float a = g.color.a;
                return p => { Color c = g.color; c.a = Lerp(a, endValue, p); g.color = c; };
            });
        }

        public static Tweener DOFillAmount(this Image img, float endValue, float duration)
        {
            // endValue is not clamped in this stub, whereas DOTween's DOFillAmount clamps it to
            // the range 0 to 1.
            return Make(img, duration, rel => { float a = img.fillAmount; return p => img.fillAmount = Lerp(a, endValue, p); });
        }

        public static Tweener DOFade(this SpriteRenderer sr, float endValue, float duration)
        {
            return Make(sr, duration, rel =>
            {
                float a = sr.color.a;
                return p => { Color c = sr.color; c.a = Lerp(a, endValue, p); sr.color = c; };
            });
        }

        // The LineRenderer stand-in holds no colours (the game never reads them), so this tween only runs its time.
        public static Tweener DOColor(this LineRenderer lr, Color2 startValue, Color2 endValue, float duration)
        {
            return Make(lr, duration, rel => p => { lr.startColor = Color.Lerp(startValue.ca, endValue.ca, p); lr.endColor = Color.Lerp(startValue.cb, endValue.cb, p); });
        }
    }
}
