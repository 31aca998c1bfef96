/*
 * Holds a rolling series of float samples with a display colour. Each push drops the oldest
 * samples once the count reaches the cap set by SetMaxEntries.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TimeGraphDataSet
{
    public Color m_displayColor;
    public List<float> m_data;

    int m_maxEntries;

    public TimeGraphDataSet()
    {
        m_data = new List<float>();
    }

    public TimeGraphDataSet(Color color)
    {
        m_data = new List<float>();
        m_displayColor = color;
    }

    public void PushData(float y)
    {
        // This is a loop so that lowering the cap trims in one push. With 5 samples and a cap of
        // 3, three samples are removed and one is added, leaving 3.
        while(m_data.Count >= m_maxEntries)
        {
            m_data.RemoveAt(0);
        }

        m_data.Add(y);
    }

    public void SetMaxEntries(int maxEntries)
    {
        m_maxEntries = maxEntries;
    }
}
