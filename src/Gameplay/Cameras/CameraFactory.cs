/*
 * Creates cameras from prefabs loaded by Resources path and parents them under a given transform.
 * It makes either a first-person camera fixed at an eye point or an orbit camera. For the orbit
 * camera it builds an OrbitCameraRotator and hands it to the prefab's OrbitCameraDriver, which
 * then moves the camera each frame.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay.Characters.Cameras;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Cameras
{
    public class CameraFactory
    {
        private const string CameraPath = "Cameras/Camera";
        private const string OrbitCameraPath = "Cameras/OrbitCamera";
        private readonly ResourcesAssetsLoader _assetsLoader;

        public CameraFactory(ResourcesAssetsLoader assetsLoader)
        {
            _assetsLoader = assetsLoader;
        }

        public Camera CreateFirstPersonCamera(Transform eyesPoint)
        {
            if (eyesPoint == null) throw new ArgumentNullException(nameof(eyesPoint));
            // Parenting without keeping the world pose, then zeroing the local pose, puts the
            // camera exactly at eyesPoint, facing its forward.
            Camera camera = UnityEngine.Object.Instantiate(_assetsLoader.Load<Camera>(CameraPath), eyesPoint, false);
            camera.transform.localPosition = Vector3.zero;
            camera.transform.localRotation = Quaternion.identity;
            return camera;
        }

        public OrbitCameraRotator CreateOrbitCamera(Transform target, OrbitCameraConfig config,
            float userSensitivity, out Camera camera)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (config == null) throw new ArgumentNullException(nameof(config));

            Camera cameraPrefab = _assetsLoader.Load<Camera>(OrbitCameraPath);
            // The parent pose is only a starting point. The rotator's constructor moves the camera
            // to its orbit position at once.
            camera = UnityEngine.Object.Instantiate(cameraPrefab, target, false);
            camera.transform.localPosition = Vector3.zero;
            camera.transform.localRotation = Quaternion.identity;

            // If building the rotator or finding the driver fails, the new camera object is
            // destroyed and the exception rethrown, so no half-wired camera stays in the scene.
            try
            {
                var rotator = new OrbitCameraRotator(target, camera.transform,
                    config.BaseLookSensitivity, userSensitivity,
                    config.MinPitch, config.MaxPitch, config.CameraDistance, config.CameraHeight);

                if (!camera.TryGetComponent(out OrbitCameraDriver driver))
                    throw new InvalidOperationException("The orbit camera prefab needs an OrbitCameraDriver.");

                // From here the driver calls the rotator's LateUpdate every frame. Without this
                // call the camera never follows the target.
                driver.Initialize(rotator);
                return rotator;
            }
            catch
            {
                UnityEngine.Object.Destroy(camera.gameObject);
                throw;
            }
        }
    }
}
