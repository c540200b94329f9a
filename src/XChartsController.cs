/*
 * Plots speed against cumulative distance for up to five trucks on an XCharts line chart, plus an
 * elevation series on a second Y axis. Start caches three DataZoom components and the grid by
 * index, so the other public methods depend on Start having run first. SetData resets the zoom and
 * clears series data before plotting, while SetChartRect resizes the RectTransform and places the
 * zoom bars and grid margins.
 */
using ALMACore.Core.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XCharts.Runtime;

public class XChartsController : MonoBehaviour
{
    public LineChart lineChart;

    public DataZoom xZoom;
    public DataZoom y1Zoom;
    public DataZoom y2Zoom;

    public GridCoord grid;

    void Start()
    {
        lineChart.Init();

        lineChart.enabled = false;

        // Index 0 is taken as the X zoom and indices 1 and 2 as the two Y zooms, so the chart's
        // component order must match.
        xZoom = lineChart.GetChartComponent<DataZoom>(0);
        y1Zoom = lineChart.GetChartComponent<DataZoom>(1);
        y2Zoom = lineChart.GetChartComponent<DataZoom>(2);

        grid = lineChart.GetChartComponent<GridCoord>(0);

        lineChart.enabled = true;

        ClearData();
    }

    //Clear the existing chart data
    public void ClearData()
    {
        // Start 0 and end 100 are percentages, which shows the full data range on every axis.
        xZoom.start = 0;
        xZoom.end = 100;
        y1Zoom.start = 0;
        y1Zoom.end = 100;
        y2Zoom.start = 0;
        y2Zoom.end = 100;

        lineChart.ClearSerieData();
        lineChart.RefreshChart();
    }


    //Sets the new chart data
    public void SetData((string name, List<SpeedTime> speedTime, List<SpeedTime> speedTimeReverseCycle)[] dataPerTruck, Vector2[] secondYAxis)
    {
        lineChart.enabled = true;

        ClearData();

        int maxNbTrucks = 5;

        // Trucks after the fifth are dropped, and series 0 to 4 must already exist on the chart.
        int nbSeries = Math.Min(dataPerTruck.Length, maxNbTrucks);

        for(int i = 0; i < nbSeries; i++)
        {
            var data = dataPerTruck[i];
            Serie serie = lineChart.GetSerie(i);
            serie.serieName = data.name;

            // The reverse cycle continues the same running distance, so outbound and return form
            // one curve: segments of 100 and 50 give points at 0, 100 and 150.
            double cumulatedDistance = 0;

            lineChart.AddData(serie.index, cumulatedDistance, 0);
            foreach (var st in data.speedTime)
            {
                cumulatedDistance += st.Distance;
                // The summed speed is scaled by 3.6, the metres-per-second to kilometres-per-hour
                // factor.
                lineChart.AddData(serie.index, cumulatedDistance, st.Speed.SpeedData.Speed.Sum() * 3.6);
            }
            foreach (var st in data.speedTimeReverseCycle)
            {
                cumulatedDistance += st.Distance;
                lineChart.AddData(serie.index, cumulatedDistance, st.Speed.SpeedData.Speed.Sum() * 3.6);
            }
        }



        // A serie named "Elevation" must exist on the chart.
        Serie elevationSerie = lineChart.GetSerie("Elevation");
        foreach (Vector2 point in secondYAxis)
        {
            lineChart.AddData(elevationSerie.index, point.x, point.y);
        }
    }

    private void DisableChart()
    {
        lineChart.enabled = false;
    }

    public RectTransform GetRectTransform()
    {
        return GetComponent<RectTransform>();
    }

    public void SetChartRect(Rect rect)
    {
        GetRectTransform().position = rect.position;
        GetRectTransform().sizeDelta = rect.size;

        if(rect.height == 0)
        {
            xZoom.top = 0;
            y1Zoom.right = 0;
            y2Zoom.left = 0;

            grid.left = 0;
            grid.right = 1;
            grid.top = 1;
            grid.bottom = 0;
        }
        else
        {
            // For a 710 by 620 rect, this gives top 600, right 690 and left 690, keeping each zoom
            // bar 20 units from an edge.
            xZoom.top = rect.height - 20;
            y1Zoom.right = rect.width - 20;
            y2Zoom.left = rect.width - 20;


            //Input values taken from the editor. Width 710, Height 620
            grid.left = 70;
            grid.right = 100;
            grid.top = 70;
            grid.bottom = 70;
                    } 
    }

    private void SetChartSize(Vector2 size)
    {
        GetRectTransform().sizeDelta = size;
    }

    private void SetGameObectPosition(Vector2 pos)
    {
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    void Update()
    {

    }
}
