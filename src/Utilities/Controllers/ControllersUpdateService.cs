/*
 * Keeps a list of controllers paired with removal conditions and, on each Update, checks and then
 * updates each pair in the order they were added. It never calls Enable or Disable, so a
 * controller that is not enabled stays inert while listed.
 */
using System;
using System.Collections.Generic;

namespace _Project.Develop.Runtime.Utilities.Controllers
{
    /// <summary>
    /// Updates its controllers each frame and drops each one once its removal condition holds.
    /// </summary>
    public class ControllersUpdateService
    {
        private readonly List<(Controller Controller, Func<bool> RemoveWhen)> _controllers =
            new List<(Controller, Func<bool>)>();

        public void Add(Controller controller, Func<bool> removeWhen)
        {
            _controllers.Add((controller, removeWhen));
        }

        public void Update(float deltaTime)
        {
            // Iterating over a copy lets removals and Add calls happen during the pass. A
            // controller added here is first updated on the next call.
            foreach (var entry in _controllers.ToArray())
            {
                // The condition is checked before updating, so a controller is not updated in the
                // frame its condition holds. Remove takes out the first equal pair.
                if (entry.RemoveWhen())
                {
                    _controllers.Remove(entry);
                    continue;
                }

                entry.Controller.Update(deltaTime);
            }
        }
    }
}
