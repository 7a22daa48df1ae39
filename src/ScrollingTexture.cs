using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class ScrollingTexture : MonoBehaviour
{
    public int staticNumber = 0;
    public Vector2 scrollingSpeed = new Vector2(2f, 0f);

    /// <summary>
    /// Lines sharing a staticNumber read one offset, so they scroll in sync.
    /// </summary>
    private static Dictionary<int, Vector2> TextureOffsets = new Dictionary<int, Vector2>(); //shared across all instances - 1 offset for each number
    private LineRenderer lineRenderer;
    private Material material;

    private static bool MasterTimeManagerSet = false;//there can only be an instance of this which updates the static offset in texture offset.
    /// <summary>
    /// Only the first instance enabled while no master exists advances offsets, using its own speed
    /// and only its own staticNumber entry.
    /// </summary>
    private bool masterTimeManager;//is this the instance that updates the static values.

    // Use this for initialization
    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        // Reading material gives this renderer its own material, so setting its offset does not
        // touch the shared asset.
        material = lineRenderer.material;

        if (material == null)
        {
            Debug.LogWarning(string.Format("{0} has a line renderer with no material assigned. It is expected for {1}", name, typeof(ScrollingTexture)));
        }
    }
    private void OnEnable()
    {
        if (MasterTimeManagerSet == false)
        {
            masterTimeManager = true;
            MasterTimeManagerSet = true;
        }
    }

    private void OnDisable()
    {
        // Releasing the flag lets the next instance enabled become master. Instances already
        // enabled do not claim it.
        if (masterTimeManager)
        {
            masterTimeManager = false;
            MasterTimeManagerSet = false;
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (material == null)
            return;

        // Entries are created lazily at zero by whichever instance reads first.
        if (TextureOffsets.ContainsKey(staticNumber) == false)
        {
            TextureOffsets.Add(staticNumber, Vector2.zero);
        }

        if (masterTimeManager)
        {
            TextureOffsets[staticNumber] += Time.deltaTime * scrollingSpeed;
        }

        material.mainTextureOffset = TextureOffsets[staticNumber];
    }
}
