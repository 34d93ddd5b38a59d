/*
 * Scene-wide hub that calls WindUpdate on every registered WindController once per frame, so
 * controllers run only while they have wind to settle. The most recent WindManager to wake
 * replaces any earlier one through the static Instance and destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wind
{
    public class WindManager : MonoBehaviour
    {
        public static WindManager Instance { get; private set; }
        public float GlobalWind { get; private set; } = 2;

        private readonly List<WindController> _updatableController = new();
        
        private void Awake()
        {
            if (Instance != null)
            {
                // Destroys the previous manager's whole GameObject, not just the component, so
                // anything else on that object is removed too.
                Destroy(Instance.gameObject);
                Debug.Log("Old Wind manager was destroyed and replaced");
            }

            Instance = this;
        }

        public void RegisterUpdate(WindController controller)
        {
            if (_updatableController.Contains(controller) == false)
            {
                _updatableController.Add(controller);
            }
            else
            {
                Debug.LogWarning("Attempting to register already registered WindController to WindManager");
            }
        }

        public void UnregisterUpdate(WindController controller)
        {
            _updatableController.Remove(controller);
        }

        private void Update()
        {
            // Iterates backward, so neither RemoveAt on destroyed entries nor a controller
            // unregistering itself inside WindUpdate skips the next element.
            for (int i = _updatableController.Count - 1; i >= 0; i--)
            {
                WindController controller = _updatableController[i];
                // Unity's bool conversion is false for destroyed objects, so controllers destroyed
                // without unregistering are removed here.
                if (controller)
                {
                    controller.WindUpdate();
                }
                else
                {
                    _updatableController.RemoveAt(i);
                }
            }

        }
    }
}
