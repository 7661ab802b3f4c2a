// Stand-in for UnityEngine.Transform and RectTransform: a 2D hierarchy whose world space is screen pixels.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 lossyScale
        {
            get
            {
                Vector3 p = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            }
        }

        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : Quaternion.Euler(parentTransform.eulerAngles + localEulerAngles);
            set => localRotation = parentTransform == null ? value : Quaternion.Euler(value.eulerAngles - parentTransform.eulerAngles);
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        /// <summary>
        /// Rotates about z only and leaves p.z unscaled, unlike Unity's full 3D transform.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            return position + Rotate(new Vector3(p.x * s.x, p.y * s.y, p.z), eulerAngles.z);
        }

        public Vector3 InverseTransformPoint(Vector3 w)
        {
            Vector3 s = lossyScale;
            Vector3 p = Rotate(w - position, -eulerAngles.z);
            return new Vector3(s.x == 0 ? 0 : p.x / s.x, s.y == 0 ? 0 : p.y / s.y, w.z);
        }

        static Vector3 Rotate(Vector3 v, float degrees)
        {
            double a = degrees * Math.PI / 180;
            return new Vector3((float)(v.x * Math.Cos(a) - v.y * Math.Sin(a)), (float)(v.x * Math.Sin(a) + v.y * Math.Cos(a)), v.z);
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 world = position;
            Vector3 euler = eulerAngles;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
                eulerAngles = euler;
            }
            if (!wasActive && gameObject.activeInHierarchy)
            {
                World.Awaken(gameObject);
            }
        }

        public void SetAsLastSibling()
        {
            parentTransform?.children.Remove(this);
            parentTransform?.children.Add(this);
        }

        // As Unity's: each child of a matching name is tried in turn, so "ask/yes" reaches past an earlier "ask".
        public Transform Find(string path)
        {
            int slash = path.IndexOf('/');
            string part = slash < 0 ? path : path.Substring(0, slash);
            foreach (Transform c in children)
            {
                Transform t = c.name == part && !c.gameObject.destroyed ? (slash < 0 ? c : c.Find(path.Substring(slash + 1))) : null;
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// Here just the local x and y, with none of the anchor or pivot offset Unity applies.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        /// <summary>
        /// Always centred on the pivot with sizeDelta as the size; in Unity the rect follows the
        /// pivot and, with stretched anchors, the parent's size too.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}
