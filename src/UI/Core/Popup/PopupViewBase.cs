/*
 * Builds this popup's show and hide tweens from the canvas group, anticlicker image, animation
 * type and alpha set in the inspector. Starting either animation kills the one in progress, and
 * destroying the popup kills whatever still runs.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Core.Popup
{
    /// <summary>
    /// A popup view with its show and hide animations. They run on unscaled time, so popups also
    /// open and close while the game is paused.
    /// </summary>
    public abstract class PopupViewBase : MonoBehaviour, IShowableView
    {
        [SerializeField] private CanvasGroup _mainGroup;
        [SerializeField] private Image _anticlicker;
        [SerializeField] private PopupAnimationTypes _animationType;
        [SerializeField, Range(0f, 1f)] private float _anticlickerMaxAlpha = 0.6f;

        /// <summary>
        /// The tween from the latest Show or Hide, kept so the next call or OnDestroy can kill it.
        /// </summary>
        private Tween _currentAnimation;

        public Tween Show()
        {
            _currentAnimation?.Kill();
            Sequence animation = PopupAnimationsCreator.CreateShowAnimation(
                _mainGroup, _anticlicker, _animationType, _anticlickerMaxAlpha);
            ModifyShowAnimation(animation);
            return _currentAnimation = animation.SetUpdate(true);
        }

        public Tween Hide()
        {
            _currentAnimation?.Kill();
            Sequence animation = PopupAnimationsCreator.CreateHideAnimation(
                _mainGroup, _anticlicker, _animationType, _anticlickerMaxAlpha);
            return _currentAnimation = animation.SetUpdate(true);
        }

        /// <summary>
        /// Lets a subclass add steps to the show sequence before it starts; Hide has no such hook.
        /// </summary>
        protected virtual void ModifyShowAnimation(Sequence animation)
        {
        }

        private void OnDestroy()
        {
            _currentAnimation?.Kill();
        }
    }
}
