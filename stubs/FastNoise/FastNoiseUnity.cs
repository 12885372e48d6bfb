// Stand-in for FastNoise's Unity component: holds the configured FastNoise that the terrain code samples.
using UnityEngine;

public class FastNoiseUnity : MonoBehaviour
{
    public FastNoise fastNoise = new FastNoise();
}
