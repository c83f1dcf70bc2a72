/*
 * Samples each watched shared variable every sampleInterval seconds, keeps its last maxPoints
 * values, and redraws the plot from scratch after each sample. SetAlrotecVars replaces the watched
 * names and clears the history. Update does the timed sampling and calls ShowGraph, which destroys
 * the old dots and places new Image dots on one y scale shared by all variables.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The graph widget: plots the recent values of the shared variables it is given (AlrotecConnector hands it the
// widget's variables), one dot per sample and a colour per variable, scaled to fit the graph container.
public class WindowGraph : MonoBehaviour
{
    public RectTransform graphContainer;
    public int maxPoints = 50;
    public float sampleInterval = 1f;
    public float dotSize = 6f;

    /// <summary>
    /// alrotecVars and samples are parallel lists, where samples[i] is the history of
    /// alrotecVars[i], so SetAlrotecVars rebuilds both together.
    /// </summary>
    private List<string> alrotecVars = new List<string>();
    private List<List<float>> samples = new List<List<float>>();
    private List<GameObject> dots = new List<GameObject>();
    private float nextSample = 0;
    private static Color[] colours = { new Color(0.2f, 0.8f, 0.2f), new Color(0.96f, 0.57f, 0f), new Color(0.2f, 0.6f, 1f), new Color(0.9f, 0.2f, 0.2f) };

    public void SetAlrotecVars(List<string> _vars)
    {
        alrotecVars = new List<string>();
        samples = new List<List<float>>();
        foreach (string name in _vars)
        {
            // Empty names are skipped, so they get no history and use up no colour.
            if (name != "")
            {
                alrotecVars.Add(name);
                samples.Add(new List<float>());
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (alrotecVars.Count == 0 || Time.time < nextSample)
        {
            return;
        }
        nextSample = Time.time + sampleInterval;

        for (int i = 0; i < alrotecVars.Count; i++)
        {
            // A name missing from allSharedVars is sampled as 0 rather than skipped, which keeps
            // every history the same length.
            float value = AlrotecUnity.allSharedVars.ContainsKey(alrotecVars[i]) ? WidgetHelper.StringToFloat(AlrotecUnity.allSharedVars[alrotecVars[i]].GetValue()) : 0;
            samples[i].Add(value);
            if (samples[i].Count > maxPoints)
            {
                samples[i].RemoveAt(0);
            }
        }
        ShowGraph();
    }

    private void ShowGraph()
    {
        foreach (GameObject dot in dots)
        {
            dot.transform.SetParent(null);
            Destroy(dot);
        }
        dots.Clear();

        RectTransform container = graphContainer != null ? graphContainer : GetComponent<RectTransform>();
        float min = float.MaxValue, max = float.MinValue;
        foreach (List<float> line in samples)
        {
            foreach (float v in line)
            {
                min = Mathf.Min(min, v);
                max = Mathf.Max(max, v);
            }
        }
        // A flat range is widened to 1 so the division below never divides by zero. For example,
        // if every sample is 5, max becomes 6 and the dots sit on the bottom edge.
        if (max - min < 1)
        {
            max = min + 1;
        }

        // Spreads maxPoints slots over the full width. For example, 50 points across 490 px gives
        // a 10 px step, so a history that is still filling up occupies only the left part.
        float xStep = container.rect.width / Mathf.Max(maxPoints - 1, 1);
        for (int i = 0; i < samples.Count; i++)
        {
            for (int j = 0; j < samples[i].Count; j++)
            {
                GameObject dot = new GameObject("GraphDot", typeof(Image));
                dot.transform.SetParent(container, false);
                RectTransform rt = dot.GetComponent<RectTransform>();
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.zero;
                rt.sizeDelta = new Vector2(dotSize, dotSize);
                rt.anchoredPosition = new Vector2(j * xStep, (samples[i][j] - min) / (max - min) * container.rect.height);
                // Colours repeat after four variables.
                dot.GetComponent<Image>().color = colours[i % colours.Length];
                dots.Add(dot);
            }
        }
    }
}
