// Stand-in for the ColliderVisualizer asset (ColliderVisualizer), written for this project's build; not the asset.
// It holds its settings; nothing is drawn.
using UnityEngine;

namespace ColliderVisualizer
{
    public class ColliderVisualizer : MonoBehaviour
    {
        public Shader coloredShader;
        public Color WireColor;

        public void Initialize()
        {
        }
    }
}
