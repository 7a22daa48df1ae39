// Stand-in for Unity's Transform: position, rotation and scale; a child keeps its offset from its
// parent (the parent's rotation and scale are not applied to it).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        /// <summary>
        /// Setting the parent keeps the world position, as in Unity.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                SetParentWithoutMessages(value);
                Engine.Refresh(gameObject);
            }
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        internal void SetParentWithoutMessages(Transform newParent)
        {
            var worldPosition = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = worldPosition;
        }
    }
}
