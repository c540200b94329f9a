// Stand-in for the XCharts plugin (XCharts.Runtime): a line chart holding its components and series data; nothing is drawn.
// The scene (the host) configures a chart with AddChartComponent and AddSerie, as the editor would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XCharts.Runtime
{
    public abstract class MainComponent
    {
        public int index { get; internal set; }
    }

    public class DataZoom : MainComponent
    {
        /// <summary>Start and end of the shown range, in percent.</summary>
        public float start { get; set; }
        public float end { get; set; } = 100f;
        public float left { get; set; }
        public float right { get; set; }
        public float top { get; set; }
        public float bottom { get; set; }
    }

    public class GridCoord : MainComponent
    {
        public float left { get; set; }
        public float right { get; set; }
        public float top { get; set; }
        public float bottom { get; set; }
    }

    public class SerieData
    {
        public int index { get; internal set; }
        public List<double> data { get; } = new List<double>();

        public double GetData(int dimension) => dimension < data.Count ? data[dimension] : 0d;
    }

    public class Serie
    {
        public string serieName { get; set; }
        public int index { get; internal set; }
        public List<SerieData> data { get; } = new List<SerieData>();
    }

    public class Line : Serie
    {
    }

    /// <summary>
    /// Here the chart derives straight from MonoBehaviour, while the XCharts chart is a UI Graphic
    /// through BaseGraph, so no layout, raycasting or rendering comes with it.
    /// </summary>
    public class BaseChart : MonoBehaviour
    {
        private readonly List<MainComponent> components = new List<MainComponent>();
        private readonly List<Serie> m_Series = new List<Serie>();

        public List<Serie> series => m_Series;
        public void Init()
        {
            // The chart is configured by the scene; nothing to set up.
        }

        public T AddChartComponent<T>() where T : MainComponent, new()
        {
            var component = new T { index = components.OfType<T>().Count() };
            components.Add(component);
            return component;
        }

        public T GetChartComponent<T>(int index = 0) where T : MainComponent => components.OfType<T>().FirstOrDefault(c => c.index == index);

        public T AddSerie<T>(string serieName = null) where T : Serie, new()
        {
            var serie = new T { index = m_Series.Count, serieName = serieName ?? "serie" + m_Series.Count };
            m_Series.Add(serie);
            return serie;
        }

        public Serie GetSerie(int serieIndex) => serieIndex >= 0 && serieIndex < m_Series.Count ? m_Series[serieIndex] : null;

        public Serie GetSerie(string serieName) => m_Series.FirstOrDefault(s => s.serieName == serieName);

        public SerieData AddData(int serieIndex, double xValue, double yValue)
        {
            Serie serie = GetSerie(serieIndex);
            if (serie == null)
            {
                return null;
            }
            var item = new SerieData { index = serie.data.Count };
            item.data.Add(xValue);
            item.data.Add(yValue);
            serie.data.Add(item);
            return item;
        }

        public void ClearSerieData() => m_Series.ForEach(s => s.data.Clear());

        public void RefreshChart()
        {
            // Redraw: nothing is drawn.
        }
    }

    public class LineChart : BaseChart
    {
    }
}
