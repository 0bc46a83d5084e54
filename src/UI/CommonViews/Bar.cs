/*
 * Holds a slider and its fill image, so a caller sets the bar's value and its fill colour through
 * two methods instead of handling either component itself.
 */
using _Project.Develop.Runtime.UI.Core;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.CommonViews
{
    public class Bar : MonoBehaviour, IView
    {
        [SerializeField] private Slider _slider;
        [SerializeField] private Image _filler;
    
        public void UpdateValue(float sliderValue)
        {
            _slider.value = sliderValue;
        }

        public void SetFillerColor(Color color)
        {
            _filler.color = color;
        }
    }
}
