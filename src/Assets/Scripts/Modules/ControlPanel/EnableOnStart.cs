using UnityEngine;

namespace BellaVio.ControlPanel
{
    public class EnableOnStart : MonoBehaviour
    {
        public MonoBehaviour component;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            // component must be assigned before Start runs, or this throws.
            component.enabled = true;   
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
