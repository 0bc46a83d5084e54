/*
 * Supplies the width and color of the interaction outline from an editable asset.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.UI
{
    [CreateAssetMenu(fileName = "OutlineConfig", menuName = "Configs/UI/Interaction/Interaction Outline")]
    public class OutlineConfig : ScriptableObject
    {
        [SerializeField, Range(1, 8)] private float _width = 2;
        [SerializeField] private Color _color = new Color(1f, 0.85f, 0.35f, 1f);

        /// <summary>
        /// Range only limits the inspector slider, so the clamp keeps any other assigned value
        /// within 1 to 8.
        /// </summary>
        public float Width => Mathf.Clamp(_width, 1, 8);
        public Color Color => _color;
    }
}
