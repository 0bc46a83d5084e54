// Stand-in for UnityEngine.Transform (engine): hierarchy and local/world space.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        // Matrices are cached until any transform anywhere changes.
        private static int _version;
        private int _matrixVersion = -1;
        private int _inverseVersion = -1;
        private Matrix4x4 _matrix;
        private Matrix4x4 _inverse;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get => _localPosition;
            set
            {
                _localPosition = value;
                _version++;
            }
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set
            {
                _localRotation = value.normalized;
                _version++;
            }
        }

        public Vector3 localScale
        {
            get => _localScale;
            set
            {
                _localScale = value;
                _version++;
            }
        }

        /// <summary>
        /// Read-only here, as is eulerAngles; Unity lets both be set.
        /// </summary>
        public Vector3 localEulerAngles => _localRotation.eulerAngles;

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(_localPosition);
            set => localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : (_parent.rotation * _localRotation).normalized;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        /// <summary>
        /// A component-wise product of local scales; Unity derives lossyScale from the world
        /// matrix, so the two differ under a rotated parent with non-uniform scale, where Unity's
        /// axes follow the rotation.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                if (_matrixVersion != _version)
                {
                    Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
                    _matrix = _parent == null ? local : _parent.localToWorldMatrix * local;
                    _matrixVersion = _version;
                }
                return _matrix;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                if (_inverseVersion != _version)
                {
                    _inverse = localToWorldMatrix.inverse;
                    _inverseVersion = _version;
                }
                return _inverse;
            }
        }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r)
        {
            localPosition = p;
            localRotation = r;
        }

        // ---- hierarchy ----

        public Transform parent => _parent;

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null)
            {
                p = null;
            }
            if (ReferenceEquals(p, _parent))
            {
                return;
            }
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError($"Can't parent {name} under its own child {p.name}.", this);
                return;
            }
            GameObject go = _gameObject;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasInScene = go._scene != null;
            bool wasActive = go.activeInHierarchy;
            Detach();
            AttachTo(p);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            if (go._scene != null && (!wasInScene || wasActive != go.activeInHierarchy))
            {
                EngineLoop.RefreshTree(go);
            }
        }

        private static float Divide(float a, float b) => b == 0f ? a : a / b;

        // Leaves the parent (or the scene's roots) without touching local values or messages.
        internal void Detach()
        {
            _version++;
            if (_parent != null)
            {
                _parent._children.Remove(this);
                _parent = null;
            }
            else
            {
                _gameObject._scene?.roots.Remove(_gameObject);
            }
        }

        // Joins p (or, for null, the roots of the object's scene); the subtree takes p's scene.
        internal void AttachTo(Transform p)
        {
            _version++;
            if (p == null)
            {
                _gameObject._scene?.roots.Add(_gameObject);
                return;
            }
            _parent = p;
            p._children.Add(this);
            SetSceneOfTree(p._gameObject._scene);
        }

        internal void SetSceneOfTree(SceneData scene)
        {
            foreach (GameObject go in CollectTree())
            {
                bool entering = go._scene == null && scene != null;
                go._scene = scene;
                if (entering)
                {
                    go._components.ForEach(EngineLoop.Register);
                }
            }
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t._parent)
            {
                if (ReferenceEquals(t, p))
                {
                    return true;
                }
            }
            return false;
        }

        // Direct children by name; '/' separates levels.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current._children.Find(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        // This object and all below it, depth first.
        internal List<GameObject> CollectTree()
        {
            var list = new List<GameObject>();
            Collect(list);
            return list;
        }

        private void Collect(List<GameObject> list)
        {
            list.Add(_gameObject);
            foreach (Transform child in _children.ToArray())
            {
                child.Collect(list);
            }
        }

        internal void CopyLocal(Transform from)
        {
            _localPosition = from._localPosition;
            _localRotation = from._localRotation;
            _localScale = from._localScale;
            _version++;
        }

        // A component of a Transform-derived type (RectTransform) takes this one's place.
        internal Transform ReplaceWith(Type type)
        {
            var replacement = (Transform)Activator.CreateInstance(type, true);
            replacement._gameObject = _gameObject;
            replacement.CopyLocal(this);
            replacement._parent = _parent;
            if (_parent != null)
            {
                _parent._children[_parent._children.IndexOf(this)] = replacement;
            }
            replacement._children.AddRange(_children);
            _children.ForEach(c => c._parent = replacement);
            _children.Clear();
            _gameObject._components[_gameObject._components.IndexOf(this)] = replacement;
            _gameObject._transform = replacement;
            _destroyed = true;
            return replacement;
        }
    }
}
