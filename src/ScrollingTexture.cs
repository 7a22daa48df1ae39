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

    private static HashSet<int> MasterTimeManagerSet = new HashSet<int>();//there can only be an instance for each number which updates its static offset in texture offset.
    /// <summary>
    /// One instance for each staticNumber advances that number's offset, using its own speed.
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
        if (MasterTimeManagerSet.Add(staticNumber))
        {
            masterTimeManager = true;
        }
    }

    private void OnDisable()
    {
        // Releasing the number lets another instance of it become master, in its next Update.
        if (masterTimeManager)
        {
            masterTimeManager = false;
            MasterTimeManagerSet.Remove(staticNumber);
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

        if (!masterTimeManager)
        {
            masterTimeManager = MasterTimeManagerSet.Add(staticNumber);
        }

        if (masterTimeManager)
        {
            TextureOffsets[staticNumber] += Time.deltaTime * scrollingSpeed;
        }

        material.mainTextureOffset = TextureOffsets[staticNumber];
    }
}
