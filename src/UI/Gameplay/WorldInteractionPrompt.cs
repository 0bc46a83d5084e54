/*
 * Keeps a world-space prompt over an interactable target and facing the camera. Initialize must
 * come before Show, because positioning reads the camera. Each LateUpdate follows the target, and
 * the prompt hides itself when the target is gone.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.UI.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    /// <summary>
    /// An order of 100 runs LateUpdate after scripts with a lower order, so the prompt follows the
    /// target's latest position.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public sealed class WorldInteractionPrompt : MonoBehaviour, IView
    {
        [SerializeField] private Canvas _canvas;
        [SerializeField] private InputHintView _hint;

        private Camera _camera;
        private IInteractable _target;

        public InputHintView Hint => _hint;

        public void Initialize(Camera camera)
        {
            _camera = camera;
            _canvas.worldCamera = camera;
        }

        public void Show(IInteractable target)
        {
            _target = target;

            // The prompt is placed before it is activated, so its first visible frame is already
            // at the target.
            UpdatePosition();

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            _target = null;
            gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            // A destroyed Unity object is not null as an interface reference. Only the cast to
            // UnityEngine.Object, with Unity's own equality check, detects it.
            if (_target == null || _target is Object unityObject && unityObject == null)
            {
                Hide();
                return;
            }

            UpdatePosition();
        }

        private void UpdatePosition() =>
            transform.SetPositionAndRotation(_target.GetPromptPosition(), _camera.transform.rotation);
    }
}
