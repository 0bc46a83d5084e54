/*
 * Designer asset for the typewriter effect; CharactersPerSecond is clamped to at least 1 even if a
 * lower value was serialized.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    [CreateAssetMenu(menuName = "Gameplay/Dialogue Settings")]
    public sealed class DialogueSettings : ScriptableObject
    {
        [SerializeField]
        private bool _useTypewriter = true;
        
        [SerializeField, Min(1)]
        private float _charactersPerSecond = 40;
        
        public bool UseTypewriter => _useTypewriter;
        public float CharactersPerSecond => Mathf.Max(1, _charactersPerSecond);
    }
}
