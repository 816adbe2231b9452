/*
 * Live window that plots the main window's RS_Seismic16 value on a single ZedGraph pane. A
 * DispatcherTimer samples it every 100 ms into a list capped at the newest 600 values and redraws
 * the whole curve on each tick. The Y axis is fixed at 0 to 1023, and the X axis counts samples
 * from 0 to 600. Closing the window stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;

using System.Windows.Forms;
using System.Windows.Forms.Integration;

using System.Windows.Threading;

using ZedGraph;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace IU_LogDataRS.PanelsGraph
{
    /// <summary>
    /// Логика взаимодействия для PanelSeismicGraph.xaml
    /// </summary>
    public partial class PanelSeismicGraph : Window
    {
        private RS_Window rsWnd;

        /// <summary>
        /// This caps the stored samples and also sets the X axis maximum, so the plot width matches
        /// the kept history.
        /// </summary>
        private Double Total_100MSec = 10 * 60;
        private List<double> valSeismic;

        private GraphPane paneSeismic;
        private DispatcherTimer timerNewValue;

        private PointPairList list = new PointPairList();

        double xmax = 10 * 60;
        double xmin = 0;
        double dx = 1;

        public PanelSeismicGraph(RS_Window rs_window)
        {
            this.InitializeComponent();

            rsWnd = rs_window;

            xmax = Total_100MSec;
            
            paneSeismic = zedGraph.GraphPane;

            paneSeismic.XAxis.Scale.Min = xmin;
            paneSeismic.XAxis.Scale.Max = xmax;

            paneSeismic.YAxis.Scale.Min = 0;
            // With both Y limits set, the scale does not follow the data, so readings outside 0 to
            // 1023 fall off the plot.
            paneSeismic.YAxis.Scale.Max = 1023;

            valSeismic = new List<double>();

            //создание таймера для вывода новых значений из DataRx
            timerNewValue = new DispatcherTimer();
            timerNewValue.Interval = TimeSpan.FromMilliseconds(100); // перерисовывать 10 Гц
            timerNewValue.Tick += new EventHandler(timerNewValue_Tick);
            timerNewValue.Start();

        }

        // добавление нового значения из потока
        private void timerNewValue_Tick(object sender, EventArgs e)
        {
            valSeismic.Add(rsWnd.RS_Seismic16);
            
            // After an add there is at most one extra value, so one removal from the front keeps
            // the history at 600.
            if (valSeismic.Count > Total_100MSec)
            {
                valSeismic.RemoveAt(0);
            }

            DrawGraphSeismic();
            
        }

        // перерисовка графика
        private void DrawGraphSeismic()
        {
            double x = 0;
                        
            paneSeismic.CurveList.Clear();

            list.Clear();
            foreach (double d in valSeismic)
            {
                list.Add(x, d);
                x += dx;
            }

            paneSeismic.CurveList.Clear();

            // The curve is rebuilt from the refilled list, and AxisChange keeps the fixed limits
            // set in the constructor.
            paneSeismic.AddCurve(null, list, System.Drawing.Color.Blue, ZedGraph.SymbolType.None);
            
            zedGraph.AxisChange();
            zedGraph.Invalidate();

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timerNewValue.Stop();
            timerNewValue = null;
        }

    }
}
