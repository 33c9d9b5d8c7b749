/*
 * Draws a line graph of best and average fitness per generation into a CPU-side texture shown by a
 * RawImage under graphImage, and places axis labels as instantiated text objects. Each
 * AddFitnessData call appends a point and redraws everything. The texture is sized to the
 * RawImage, cleared to white and gridded. Once two or more points exist, bounds are computed and
 * both fitness lines and the labels are drawn. The texture is uploaded only at the end by Apply,
 * and a button toggles whether the graph object is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class FitnessGraphWithGrid : MonoBehaviour
{
    [Header("Graph Components")]
    public GameObject graphImage;

    [Header("Legend")]
    public TMP_Text bestLegendText;
    public TMP_Text averageLegendText;

    public Color gridColor              = new Color(.8f, .8f, .8f, 1f);
    public Color bestLineColor          = Color.green;
    public Color averageLineColor       = Color.blue;
    /// <summary>
    /// Counts grid intervals, so each axis draws one more line than this, and verticalGridCount
    /// also caps the number of x-axis label intervals.
    /// </summary>
    public int   verticalGridCount      = 10;
    public int   horizontalGridCount    = 5;

    [Header("Axis Labels")]
    public RectTransform  xAxisLabelContainer;
    public RectTransform  xAxisLabelBackgroundContainer;
    public RectTransform  yAxisLabelContainer;
    public TMP_Text       axisLabelPrefab;

    [Header("Controls")]
    public Button toggleButton;

    private Texture2D            graphTexture;
    private int                  graphWidth, graphHeight;
    /// <summary>
    /// Points stay in arrival order, and the lines join consecutive entries in that order, not in
    /// generation order.
    /// </summary>
    private readonly List<DataPoint> dataPoints = new List<DataPoint>();

    private struct DataPoint { public int generation; public float best, average; public DataPoint(int g,float b,float a){generation=g;best=b;average=a;} }

    void Start()
    {
        toggleButton.onClick.AddListener(ToggleView);
    }

    public void AddFitnessData(int generation, float best, float average)
    {
        dataPoints.Add(new DataPoint(generation, best, average));
        RefreshGraph();
    }

    /// <summary>
    /// Only the data is cleared here; the texture and the labels stay as they are until the next
    /// AddFitnessData redraws them.
    /// </summary>
    public void Reset() => dataPoints.Clear();

    public void ToggleView() => graphImage.SetActive(!graphImage.activeSelf);

    private void RefreshGraph()
    {
        EnsureTexture();
        ClearTexture();
        DrawGridLines();

        // A line needs two points, so with fewer than two only the grid is drawn and any old
        // labels are removed.
        if (dataPoints.Count > 1)
        {
            ComputeDataBounds(out float minF, out float maxF, out int maxGen);
            PlotFitnessLines(maxGen, minF, maxF);
            UpdateAxisLabels(maxGen, minF, maxF);
        }
        else
        {
            ClearLabels(xAxisLabelContainer);
            ClearLabels(xAxisLabelBackgroundContainer);
            ClearLabels(yAxisLabelContainer);
        }

        ApplyTexture();
        UpdateLegends();
    }

    private void EnsureTexture()
    {
        // The texture is sized to the RawImage's rect, rounded to whole pixels, and it is rebuilt
        // only when that size changes.
        var rect = graphImage.GetComponentInChildren<RawImage>().rectTransform.rect;
        int w = Mathf.RoundToInt(rect.width), h = Mathf.RoundToInt(rect.height);

        if (graphTexture == null || w != graphWidth || h != graphHeight)
        {
            graphWidth  = w;
            graphHeight = h;
            // The old texture is released, so resizing does not leave it behind.
            if (graphTexture != null) Destroy(graphTexture);
            // Point filtering keeps the one-pixel lines sharp, with no blur between texels, when
            // the image is scaled.
            graphTexture  = new Texture2D(w, h, TextureFormat.RGBA32, false) {
                filterMode = FilterMode.Point
            };
        }
    }

    private void ClearTexture()
    {
        // The whole array is filled first and then set in a single SetPixels call, so the texture
        // is cleared to white in one pass.
        var pixels = new Color[graphWidth * graphHeight];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
        graphTexture.SetPixels(pixels);
    }

    private void DrawGridLines()
    {
        // vertical
        for (int i = 0; i <= verticalGridCount; i++)
        {
            // Spacing uses width - 1 so that the last line lands on the last pixel column; for
            // example, width 201 with 10 intervals puts a line every 20 pixels from 0 to 200.
            int x = Mathf.RoundToInt(i * (graphWidth - 1f) / verticalGridCount);
            DrawLine(x, 0, x, graphHeight - 1, gridColor);
        }
        // horizontal
        for (int i = 0; i <= horizontalGridCount; i++)
        {
            int y = Mathf.RoundToInt(i * (graphHeight - 1f) / horizontalGridCount);
            DrawLine(0, y, graphWidth - 1, y, gridColor);
        }
    }

    private void ComputeDataBounds(out float minF, out float maxF, out int maxGen)
    {
        minF   = float.MaxValue;
        maxF   = float.MinValue;
        // Stepping back adds earlier generations after later ones, so the largest generation is
        // searched for rather than taken from the last point.
        maxGen = 0;

        foreach (var dp in dataPoints)
        {
            maxGen = Mathf.Max(maxGen, dp.generation);
            minF = Mathf.Min(minF, Mathf.Min(dp.best, dp.average));
            maxF = Mathf.Max(maxF, Mathf.Max(dp.best, dp.average));
        }
        // If every value is equal, the range would be zero and ToPixel would divide by it, so it
        // is widened by one; for example, all fitness 2 gives the range 2 to 3 and lines along the
        // bottom row.
        if (Mathf.Approximately(minF, maxF))
        {
            maxF = minF + 1f;
        }
    }

    private void PlotFitnessLines(int maxGen, float minF, float maxF)
    {
        // best fitness
        for (int i = 1; i < dataPoints.Count; i++)
        {
            var p0 = ToPixel(dataPoints[i - 1], maxGen, minF, maxF, true);
            var p1 = ToPixel(dataPoints[i],     maxGen, minF, maxF, true);
            // Pixel coordinates are truncated to int before they are drawn.
            DrawLine((int)p0.x,(int)p0.y,(int)p1.x,(int)p1.y,bestLineColor);
        }
        // average fitness
        for (int i = 1; i < dataPoints.Count; i++)
        {
            var p0 = ToPixel(dataPoints[i - 1], maxGen, minF, maxF, false);
            var p1 = ToPixel(dataPoints[i],     maxGen, minF, maxF, false);
            DrawLine((int)p0.x,(int)p0.y,(int)p1.x,(int)p1.y,averageLineColor);
        }
    }

    private Vector2 ToPixel(DataPoint dp, int maxGen, float minF, float maxF, bool isBest)
    {
        // Generation is scaled against maxGen and fitness against the minF..maxF range, both onto
        // 0..size-1. For example, width 201, maxGen 50 and generation 25 give x 100, and height
        // 101, range 1..5 and best 3 give y 50. Texture row 0 is the bottom row, so higher fitness
        // is drawn higher.
        float x = (dp.generation / (float)maxGen) * (graphWidth - 1);
        float y = ((isBest ? dp.best : dp.average) - minF) / (maxF - minF) * (graphHeight - 1);
        return new Vector2(x, y);
    }

    private void UpdateAxisLabels(int maxGen, float minF, float maxF)
    {
        UpdateXAxis(maxGen);
        UpdateYAxis(minF, maxF);
    }

    private void UpdateXAxis(int maxGen)
    {
        ClearLabels(xAxisLabelContainer);
        ClearLabels(xAxisLabelBackgroundContainer);

        // There is one label per generation while maxGen is below verticalGridCount, and otherwise
        // verticalGridCount + 1 evenly spaced labels; for example, maxGen 4 gives labels 0 to 4,
        // and maxGen 50 with 10 intervals gives 0, 5, ... 50.
        int labelCount = Mathf.Min(verticalGridCount, maxGen) + 1;
        float containerWidth = xAxisLabelContainer.rect.width;
        float containerHeight = xAxisLabelContainer.rect.height;
        
        for (int i = 0; i < labelCount; i++)
        {
            // The first and last labels go into the separate background container and get half the
            // usual width.
            bool isBackground = i == 0 || i== labelCount - 1;
            var txt = Instantiate(axisLabelPrefab, isBackground ? xAxisLabelBackgroundContainer : xAxisLabelContainer);
            // compute generation value for this label
            txt.text = (labelCount <= verticalGridCount)
                        ? i.ToString()
                        : Mathf.RoundToInt(maxGen * i / (float)verticalGridCount).ToString();

            RectTransform rt = txt.rectTransform;
            rt.anchorMax = rt.anchorMin = new Vector2(0f, 0f);
            rt.pivot = new Vector2(0.5f, 0.5f);

            float labelWidth = isBackground? containerWidth/2 : containerWidth / (labelCount - 1);
            rt.sizeDelta = new Vector2(labelWidth, containerHeight);
            // Labels are centred at equal steps across the container, from the left edge to the
            // right edge.
            rt.anchoredPosition = new Vector2(i * (containerWidth / (labelCount-1)), 0f);
        }
    }

    private void UpdateYAxis(float minF, float maxF)
    {
        ClearLabels(yAxisLabelContainer);
        int labelCount       = horizontalGridCount + 1;
        float containerHeight= yAxisLabelContainer.rect.height;
        float containerWidth = yAxisLabelContainer.rect.width;

        for (int i = 0; i < labelCount; i++)
        {
            var txt = Instantiate(axisLabelPrefab, yAxisLabelContainer);
            // Values step evenly from minF to maxF in horizontalGridCount steps and are printed
            // with one decimal.
            txt.text = (minF + (maxF - minF) * i / horizontalGridCount).ToString("F1");

            RectTransform rt = txt.rectTransform;
            rt.anchorMax = rt.anchorMin = new Vector2(0f, 0f);
            rt.pivot     = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(containerWidth, containerHeight / labelCount);
            // The height is split into labelCount equal bands and each label is centred in its own
            // band; for example, height 120 with 6 labels gives bands of 20 and centres at 10, 30,
            // ... 110.
            rt.anchoredPosition = new Vector2(0f, i * (containerHeight/labelCount) + (containerHeight/labelCount)/2);
        }
    }

    private void ClearLabels(RectTransform container)
    {
        // Children are removed from the last index down, and Destroy takes effect at the end of
        // the frame.
        for (int i = container.childCount - 1; i >= 0; i--)
            Destroy(container.GetChild(i).gameObject);
    }

    // minimal Bresenham
    private void DrawLine(int x0, int y0, int x1, int y1, Color col)
    {
        // The error term decides each step whether to move x, y or both, so the line stays within
        // half a pixel of the ideal segment in every direction.
        int dx   = Mathf.Abs(x1 - x0), dy = Mathf.Abs(y1 - y0);
        int stepX= x0 < x1 ? 1 : -1, stepY = y0 < y1 ? 1 : -1;
        int err  = dx - dy;

        while (true)
        {
            // Pixels that fall off the texture are skipped rather than clamped, which clips any
            // part of a line that lies outside.
            if (x0 >= 0 && x0 < graphWidth && y0 >= 0 && y0 < graphHeight)
                graphTexture.SetPixel(x0, y0, col);
            // The loop ends only when both coordinates reach the end point.
            if (x0 == x1 && y0 == y1) break;
            int e2 = 2 * err;
            if (e2 > -dy) { err -= dy; x0 += stepX; }
            if (e2 < dx)  { err += dx; y0 += stepY; }
        }
    }

    private void ApplyTexture()
    {
        // Apply uploads every SetPixel change made since the last upload, and the texture is
        // assigned again each time because EnsureTexture may have replaced it.
        graphTexture.Apply();
        graphImage.GetComponentInChildren<RawImage>().texture = graphTexture;
    }

    private void UpdateLegends()
    {
        if (bestLegendText != null)
        {
            bestLegendText.text  = "Best Fitness _________";
            bestLegendText.color = bestLineColor;
        }
        if (averageLegendText != null)
        {
            averageLegendText.text  = "Average Fitness _________";
            averageLegendText.color = averageLineColor;
        }
    }
}
