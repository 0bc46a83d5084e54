/*
 * Forwards jump presses from character input to the jumper, only while input is in Gameplay mode.
 * Jumping reacts to the event alone, so the per-frame logic is empty.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Characters;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Contracts;

namespace _Project.Develop.Runtime.Gameplay.Characters.Controllers
{
    public class JumpController : Controller
    {
        private readonly ICharacterJumper _characterJumper;
        private readonly ICharacterInput _characterInput;

        public JumpController(ICharacterJumper characterJumper, ICharacterInput characterInput)
        {
            _characterJumper = characterJumper;
            _characterInput = characterInput;
        }

        protected override void UpdateLogic(float deltaTime)
        {

        }

        protected override void OnEnable()
        {
            // The handler is added here and removed in OnDisable, so presses are ignored while the
            // controller is disabled.
            _characterInput.JumpPressed += OnJumpPressed;
        }

        private void OnJumpPressed()
        {
            // Presses in any other mode are dropped, not stored for later.
            if (_characterInput.CurrentMode == CommonInputMode.Gameplay) _characterJumper.Jump();
        }

        protected override void OnDisable()
{
    _characterInput.JumpPressed -= OnJumpPressed;
}
    }
}
