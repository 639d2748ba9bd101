/*
 * Each frame scrolls the renderer's main texture offset and passes an accumulated time value to
 * the material's "_ShaderTime" property.
 */
using UnityEngine;

public class ScrollTex : MonoBehaviour
{
    [SerializeField]
    public float ScrollX = 0.5f;

    [SerializeField]
    public float ScrollY = 0.5f;

    private float _shaderTime = 0f;

    // Update is called once per frame
    void Update()
    {
        Renderer r = GetComponent<Renderer>();

        if(r != null)
        {
            // The offset comes from total game time rather than being added each frame: with 0.5
            // on both axes it is (2, 2) after 4 seconds.
            r.material.mainTextureOffset = new Vector2(Time.time * ScrollX, Time.time * ScrollY);

            // For the magic shader
            _shaderTime += Time.deltaTime;
            r.material.SetFloat("_ShaderTime", _shaderTime);
        }
    }
}
