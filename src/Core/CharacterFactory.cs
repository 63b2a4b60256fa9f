/*
 * Spawns characters from Resources prefabs named by type. Placed in a scene, the component spawns
 * its own type at its own position and rotation on Start and then destroys itself; the static
 * Build methods can be called from anywhere.
 */
using Regret.Core.Controller;
using UnityEngine;

namespace Regret.Core
{
    public class CharacterFactory : MonoBehaviour
    {
        public string type;

        private void Start()
        {
            Build(this.type, new FactoryParameters()
            {
                position = transform.position, rotation = transform.rotation
            });
            Destroy(gameObject);
        }

        private void Update()
        {
        }

        public static void Build(string type)
        {
            Build(type, FactoryParameters.none);
        }

        public static void Build(string type, FactoryParameters parameters)
        {
            // The prefab must exist at that Resources path and carry a BasicController, which
            // receives type as controllerName.
            GameObject go = Instantiate(Resources.Load<GameObject>(type), parameters.position, parameters.rotation);
            go.name = type;
            go.GetComponent<BasicController>().controllerName = type;
        }

        public struct FactoryParameters
        {
            public Vector3 position;
            public Quaternion rotation;
            public static FactoryParameters none = new FactoryParameters { rotation = Quaternion.identity };
        }
    }
}
