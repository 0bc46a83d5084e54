/*
 * Groups controllers so that one Enable, Disable or Update reaches each child in array order.
 * Children go through their own Enable and Disable, so a child that is already in that state is
 * skipped. Children are updated only while the composite itself is enabled, because
 * Controller.Update checks that first.
 */
namespace _Project.Develop.Runtime.Utilities.Controllers
{
    /// <summary>
    /// Enables, disables and updates its controllers together, in the order given.
    /// </summary>
    public class CompositeController : Controller
    {
        private readonly Controller[] _controllers;

        public CompositeController(params Controller[] controllers)
        {
            _controllers = controllers;
        }

        protected override void UpdateLogic(float deltaTime)
        {
            foreach (Controller controller in _controllers)
                controller.Update(deltaTime);
        }

        protected override void OnEnable()
        {
            foreach (Controller controller in _controllers)
                controller.Enable();
        }

        protected override void OnDisable()
        {
            foreach (Controller controller in _controllers)
                controller.Disable();
        }
    }
}
