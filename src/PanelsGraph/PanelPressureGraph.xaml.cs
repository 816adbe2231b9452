/*
 * Live window that plots the main window's depth and pressure readings as two stacked ZedGraph
 * panes with linked X axes. A DispatcherTimer reads RS_DepthF32 and RS_PressureF32 every 100 ms
 * and appends them to two parallel lists trimmed to the newest 600 samples. Both curves are
 * rebuilt from scratch on each tick. Closing the window stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ZedGraph;
using System.Drawing;
using System.Drawing.Drawing2D;

using System.Windows.Interop;

namespace IU_LogDataRS.PanelsGraph
{
    /// <summary>
    /// Interaction logic for PanelPressureGraph.xaml
    /// </summary>
    public partial class PanelPressureGraph : Window
    {
        /// <summary>
        /// This is the window length in samples: 600 samples taken 100 ms apart cover 60 seconds.
        /// It also becomes xmax, so the plot is exactly as wide as the kept history.
        /// </summary>
        private double Total_100MSec = 1 * 60 * 10; //около 1 мин
        private RS_Window rsWnd;
        double xmax = 60 * 10 * 1;
        double xmin = 0;
        /// <summary>
        /// This is the X step per sample, so x is a sample index, not a time in seconds.
        /// </summary>
        double dx = 1;
        private Graphics g;

        MasterPane masterPane;
        GraphPane paneD;
        GraphPane paneP;
        LineItem CurveD;
        LineItem CurveP;
        PointPairList listPress = new PointPairList();
        PointPairList listDepth = new PointPairList();

        private List<double> valPress;
        private List<double> valDepth;
        private DispatcherTimer timerNewValue;
        
        public PanelPressureGraph(RS_Window rs_window)
        {
            this.InitializeComponent();

            rsWnd = rs_window;

            xmax = Total_100MSec;

            masterPane = zedGraph.MasterPane;
            masterPane.Margin.All = 5;
            masterPane.InnerPaneGap = 1;

            // включить синхронизацию осей //
            zedGraph.IsSynchronizeXAxes = true;
            // The Graphics object is needed only for SetLayout to measure the panes, and is
            // disposed right after it.
            g = System.Drawing.Graphics.FromHwnd(new WindowInteropHelper(this).Handle);
            
            paneD = new GraphPane();
            paneP = new GraphPane();

            // Setting Min and Max fixes the X range at 0 to 600 while the points scroll. The Y
            // axes get only a fixed floor of 0, and their top is left to AxisChange.
            paneD.XAxis.Scale.Min = xmin;
            paneD.XAxis.Scale.Max = xmax;

            paneP.XAxis.Scale.Min = xmin;
            paneP.XAxis.Scale.Max = xmax;

            paneD.YAxis.Scale.Min = 0;
            paneP.YAxis.Scale.Min = 0;

            // Removing the default pane leaves the master pane holding just these two.
            masterPane.PaneList.Clear();

            masterPane.Add(paneD);
            masterPane.Add(paneP);
            // SingleColumn stacks the panes in one column in the order they were added, so depth
            // sits above pressure.
            masterPane.SetLayout(g, PaneLayout.SingleColumn);
            g.Dispose();

            zedGraph.AxisChange();
            zedGraph.Invalidate();

            valPress = new List<double>();
            valDepth = new List<double>();

            //создание таймера для вывода новых значений из DataRx
            timerNewValue = new DispatcherTimer();
            timerNewValue.Interval = TimeSpan.FromMilliseconds(100); // перерисовывать 10 Гц
            timerNewValue.Tick += new EventHandler(timerNewValue_Tick);
            timerNewValue.Start();

        }

        // добавление нового значения из потока
        private void timerNewValue_Tick(object sender, EventArgs e)
        {
            // Both lists get one value per tick, so they stay the same length and a single count
            // check can trim both.
            valPress.Add(rsWnd.RS_PressureF32);
            valDepth.Add(rsWnd.RS_DepthF32);

            // After an add the count exceeds the limit by at most one, so removing the oldest item
            // keeps the lists at 600. RemoveAt(0) shifts the rest down, which makes the curve
            // slide left.
            if (valPress.Count > Total_100MSec)
            {
                valPress.RemoveAt(0);
                valDepth.RemoveAt(0);
            }

            DrawGraphPressure();
            
        }
        
        // перерисовка графика
        private void DrawGraphPressure()
        {
            double x = 0;
            double s = 0;

            // The point lists are reused and the curves are added again on every tick, so no old
            // curve stays in either pane.
            listPress.Clear();
            listDepth.Clear();

            paneP.CurveList.Clear();
            foreach (double d in valPress)
            {
                listPress.Add(x, d);
                x += dx;
            }

            paneD.CurveList.Clear();
            foreach (double d in valDepth)
            {
                listDepth.Add(s, d);
                s += dx;
            }

            CurveD = paneD.AddCurve("Глубина", listDepth, System.Drawing.Color.Blue, SymbolType.None);
            CurveD.Line.Width = 2.5f;

            CurveP = paneP.AddCurve("Давление", listPress, System.Drawing.Color.Red, SymbolType.None);
            CurveP.Line.Width = 2.5f;

            // AxisChange recomputes the automatic Y scale from the new points before Invalidate
            // repaints.
            zedGraph.AxisChange();
            zedGraph.Invalidate();

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopping the timer ends the ticks that read from the main window once this window is
            // gone.
            timerNewValue.Stop();
            timerNewValue = null;
        }

    }
}
