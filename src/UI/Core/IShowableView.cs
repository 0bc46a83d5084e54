/*
 * Extends IView with Show and Hide methods that return DOTween tweens.
 */
using DG.Tweening;

namespace _Project.Develop.Runtime.UI.Core
{
    public interface IShowableView : IView
    {
        Tween Hide();
        Tween Show();
    }
}
