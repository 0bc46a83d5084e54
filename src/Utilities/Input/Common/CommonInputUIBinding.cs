/*
 * Drives a Unity UI input module from the shared common input. Initialize points the module at the
 * reader's action asset and at runtime-created references to its UI actions. It then listens to
 * ModeChanged so the module stays enabled only in UI mode. Release undoes all of this and runs
 * both before a new Initialize and on destroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using CommonInputActions = _Project.Develop.Runtime.Utilities.Input.Unity.CommonInput;

namespace _Project.Develop.Runtime.Utilities.Input.Common
{
    [RequireComponent(typeof(InputSystemUIInputModule))]
    public class CommonInputUIBinding : MonoBehaviour
    {
        /// <summary>
        /// Runtime-created reference assets owned by this binding and destroyed in Release.
        /// </summary>
        private readonly List<InputActionReference> _references = new List<InputActionReference>();
        private CommonInputReader _reader;
        private InputSystemUIInputModule _module;

        public void Initialize(CommonInputReader reader)
        {
            if (reader == null)
            {
                throw new System.ArgumentNullException(nameof(reader));
            }

            // Clears any earlier binding, so a second Initialize neither leaks references nor
            // subscribes Refresh twice.
            Release();
            _reader = reader;
            _module = GetComponent<InputSystemUIInputModule>();
            // The module stays off while its actions are swapped, and Refresh decides whether it
            // comes back on.
            _module.enabled = false;

            CommonInputActions actions = reader.Actions;
            _module.actionsAsset = actions.asset;
            _module.point = Reference(actions.UI.Point);
            _module.leftClick = Reference(actions.UI.Click);
            _module.scrollWheel = Reference(actions.UI.ScrollWheel);
            _module.move = Reference(actions.UI.Navigate);
            _module.submit = Reference(actions.UI.Submit);
            _module.cancel = Reference(actions.UI.Cancel);
            // Inputs this binding does not supply are left with no action.
            _module.rightClick = null;
            _module.middleClick = null;
            _module.trackedDevicePosition = null;
            _module.trackedDeviceOrientation = null;
            _reader.ModeChanged += Refresh;
            // Applies the current mode at once instead of waiting for the next switch.
            Refresh();
        }

        private InputActionReference Reference(InputAction action)
        {
            InputActionReference reference = InputActionReference.Create(action);
            _references.Add(reference);
            return reference;
        }

        private void Refresh()
        {
            // Unity's null check also treats a destroyed module as null.
            if (_module != null)
            {
                _module.enabled = _reader.CurrentMode == CommonInputMode.UI;
            }
        }

        private void OnDestroy()
        {
            Release();
        }

        private void Release()
        {
            // Nothing was bound, so there is nothing to undo.
            if (_reader == null)
            {
                return;
            }

            _reader.ModeChanged -= Refresh;

            if (_module != null)
            {
                _module.enabled = false;
                _module.point = null;
                _module.leftClick = null;
                _module.scrollWheel = null;
                _module.move = null;
                _module.submit = null;
                _module.cancel = null;
                _module.actionsAsset = null;
            }

            foreach (InputActionReference reference in _references)
            {
                if (reference != null)
                {
                    Destroy(reference);
                }
            }

            _references.Clear();
            _reader = null;
            _module = null;
        }
    }
}
