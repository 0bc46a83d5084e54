/*
 * Maps each view id to a prefab path under Resources, loads that prefab through the assets loader
 * and instantiates it under the given parent. Release destroys the view's whole GameObject. The
 * table is fixed, so a new view needs its id and path added here.
 */
using System;
using System.Collections.Generic;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using UnityEngine;
using Object = UnityEngine.Object;

namespace _Project.Develop.Runtime.UI.Core
{
    /// <summary>
    /// Creates views from their prefabs in Resources by view id.
    /// </summary>
    public class ViewsFactory
    {
        private readonly Dictionary<string, string> _viewIDToResourcesPath = new Dictionary<string, string>
        {
            { ViewIDs.ConfirmPopup, "UI/Popups/ConfirmPopup" },
            { ViewIDs.SettingsPopup, "UI/Popups/SettingsPopup" },
            { ViewIDs.PausePopup, "UI/Gameplay/PausePopup" },
            { ViewIDs.WorldInteractionPrompt, "UI/Gameplay/WorldInteractionPrompt" },
            { ViewIDs.Dialogue, "UI/Gameplay/Dialogue" },
            { ViewIDs.MainSceneScreen, "UI/MainScene/MainSceneScreen" },
        };

        private readonly ResourcesAssetsLoader _resourcesAssetsLoader;

        public ViewsFactory(ResourcesAssetsLoader resourcesAssetsLoader)
        {
            _resourcesAssetsLoader = resourcesAssetsLoader;
        }

        public TView Create<TView>(string viewId, Transform parent = null) where TView : MonoBehaviour, IView
        {
            // An unknown id throws ArgumentException; a known id whose prefab isn't found throws
            // InvalidOperationException.
            if (_viewIDToResourcesPath.TryGetValue(viewId, out string resourcePath) == false)
                throw new ArgumentException($"No view with id '{viewId}'.", nameof(viewId));

            TView prefab = _resourcesAssetsLoader.Load<TView>(resourcePath);

            if (prefab == null)
                throw new InvalidOperationException($"View '{viewId}' not found at '{resourcePath}'.");

            // With no parent the instance is placed at the scene root.
            return Object.Instantiate(prefab, parent);
        }

        public void Release<TView>(TView view) where TView : MonoBehaviour, IView
        {
            // Unity's Destroy takes effect at the end of the frame, so the view still exists until
            // then.
            Object.Destroy(view.gameObject);
        }
    }
}
