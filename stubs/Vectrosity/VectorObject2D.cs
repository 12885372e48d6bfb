// Stand-in for Vectrosity's VectorObject2D (the component that holds a UI line; headless, nothing is drawn).
using UnityEngine;

namespace Vectrosity
{
    public class VectorObject2D : MonoBehaviour
    {
        public VectorLine vectorLine = new VectorLine("VectorObject2D");
    }
}
