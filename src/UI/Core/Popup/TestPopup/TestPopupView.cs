/*
 * A popup view with one text label that fades in after the rest of the show animation.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Core.Popup.TestPopup
{
    public class TestPopupView : PopupViewBase
    {
        [SerializeField] private TMP_Text _text;
    
        public void SetText(string text)
        {
            _text.text = text;
        }

        protected override void ModifyShowAnimation(Sequence animation)
        {
            base.ModifyShowAnimation(animation);
            // Append places the 0.2s fade after everything already in the sequence, so the text
            // appears last.
            animation.Append(_text.DOFade(1, 0.2f).From(0));
        }
    }
}
