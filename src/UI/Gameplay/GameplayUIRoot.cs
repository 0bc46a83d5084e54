using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    /// <summary>
    /// Gameplay canvas: HUD and popup layers and the interaction HUD elements.
    /// </summary>
    public class GameplayUIRoot : MonoBehaviour
    {
        [field: SerializeField] public Transform HUDLayer { get; private set; }
        [field: SerializeField] public Transform PopupsLayer { get; private set; }
        [field: SerializeField] public GameObject Crosshair { get; private set; }
        [field: SerializeField] public HoldProgressView HoldProgress { get; private set; }
        [field: SerializeField] public InputHintView InteractionHint { get; private set; }
    }
}
