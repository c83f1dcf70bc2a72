/*
 * Update turns the needle to the angle of speed each frame, and CreateSpeedLabels, run at Start
 * and public for reruns, rebuilds the labels. Both go through SpeedToAngle, so the needle and the
 * labels agree.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// The gauge style of the progress bar: a needle turning from minAngle (speedMin) to maxAngle (speedMax), and
// labelCount + 1 value labels spread along the dial, copied from the label template.
public class Speedometer : MonoBehaviour
{
    public float speedMin = 0;
    public float speedMax = 100;
    public float speed = 0;

    public Transform needle;
    public Transform labelTemplate;
    public int labelCount = 10;
    public float labelRadius = 110;
    public float minAngle = 210;
    public float maxAngle = -30;

    private List<GameObject> labels = new List<GameObject>();

    void Start()
    {
        CreateSpeedLabels();
    }

    // Update is called once per frame
    void Update()
    {
        if (needle != null)
        {
            needle.localEulerAngles = new Vector3(0, 0, SpeedToAngle(speed));
        }
    }

    public void CreateSpeedLabels()
    {
        // Old labels are detached first so they leave the parent at once, since Destroy only
        // removes them at the end of the frame.
        foreach (GameObject label in labels)
        {
            label.transform.SetParent(null);
            Destroy(label);
        }
        labels.Clear();

        if (labelTemplate == null)
        {
            return;
        }
        labelTemplate.gameObject.SetActive(false);

        for (int i = 0; i <= labelCount; i++)
        {
            // The default range 0–100 with labelCount 10 gives 11 labels: 0, 10, …, 100. Mathf.Max
            // keeps a labelCount of 0 from dividing by zero, which leaves one label at speedMin.
            float value = speedMin + (speedMax - speedMin) * i / Mathf.Max(labelCount, 1);
            float angle = SpeedToAngle(value) * Mathf.Deg2Rad;

            GameObject label = Instantiate(labelTemplate.gameObject, labelTemplate.parent);
            label.name = "SpeedLabel";
            label.SetActive(true);
            label.transform.localPosition = new Vector3(Mathf.Cos(angle) * labelRadius, Mathf.Sin(angle) * labelRadius, 0);
            if (label.GetComponentInChildren<TextMeshProUGUI>(true))
            {
                label.GetComponentInChildren<TextMeshProUGUI>(true).text = Mathf.RoundToInt(value).ToString();
            }
            labels.Add(label);
        }
    }

    private float SpeedToAngle(float _speed)
    {
        float range = speedMax - speedMin;
        // Speed 50 of 0–100 gives t 0.5 and an angle of 210 − 240 × 0.5 = 90. Out-of-range speeds
        // pin the needle at an end, and a zero range gives minAngle.
        float t = range == 0 ? 0 : Mathf.Clamp01((_speed - speedMin) / range);
        return minAngle + (maxAngle - minAngle) * t;
    }
}
