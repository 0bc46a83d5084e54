/*
 * Builds DOTween sequences for showing and hiding a popup body and the image that dims what lies
 * behind it.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Core.Popup
{
    public class PopupAnimationsCreator
    {
        public static Sequence CreateShowAnimation(CanvasGroup body, Image anticlicker, 
            PopupAnimationTypes animationType, float anticlickerMaxAlpha)
        {
            switch (animationType)
            {
                case PopupAnimationTypes.None:
                    return DOTween.Sequence();

                case PopupAnimationTypes.Expand:
                    // Join starts both tweens together. The overlay fades from 0 to its maximum
                    // alpha in 0.2s while the body scales from 0 to 1 in 0.5s with an OutBack
                    // overshoot, so the sequence lasts 0.5s.
                    return DOTween.Sequence()
                        .Append(anticlicker.DOFade(anticlickerMaxAlpha, 0.2f).From(0))
                        .Join(body.transform.DOScale(1f, 0.5f).From(0).SetEase(Ease.OutBack));

                case PopupAnimationTypes.Fade:
                    // The body's alpha goes from 0 to 1 in 0.3s alongside the 0.2s overlay fade,
                    // so the sequence lasts 0.3s.
                    return DOTween.Sequence()
                        .Append(anticlicker.DOFade(anticlickerMaxAlpha, 0.2f).From(0))
                        .Join(body.DOFade(1, 0.3f).From(0));

                default:
                    // Any value not listed above throws.
                    throw new ArgumentException("animationType");
            }
        }

        public static Sequence CreateHideAnimation(CanvasGroup body, Image anticlicker, 
            PopupAnimationTypes animationType, float anticlickerMaxAlpha)
        {
            // Returns an empty sequence whatever arguments are given.
            return DOTween.Sequence();
        }
    }
}
