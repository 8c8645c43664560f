using Nevron.Chart;
using Nevron.Chart.WinForm;
using Nevron.GraphicsCore;
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.VideoSource;
using System.Drawing;

namespace Melbelor.ZAF.Activity.UI
{
    /// <summary>
    /// The after paint implementation for the activity plot, painting the hairline and bursts.
    /// This object is responsible for painting the hairline as well as the burst indicators.
    /// It has to be registered manually and be passed a chart control and a video source.<br />
    /// <b>NZCActUIActivityPlotHairlineAndBurstsPaintCallback</b>
    /// </summary>
    public class NZCActUIActivityPlotHairlineAndBurstsPaintCallback : INPaintCallback
    {
        #region Members
        private NChartControl                               m_chartControl;
        private NChart                                      m_chart;
        private NZCVsrcSVideoFileSource                    m_videoFileSource;
        private NStrokeStyle                                m_hairLineStrokeStyle;
        private NZCActSActivityMeasurement                m_measurement;
        #endregion


        #region Construction/Destruction
        /// <summary>
        /// Create the painting callback object and pass it the chart control and the video source.
        /// </summary>
        /// <param name="chartControl">The chart control to paint to.</param>
        /// <param name="videoFileSource">The video source that is being played; null when the video is missing.</param>
        public NZCActUIActivityPlotHairlineAndBurstsPaintCallback(NChartControl chartControl, NZCVsrcSVideoFileSource videoFileSource)
        {
            m_chartControl = chartControl;
            // Only the first chart of the control is used, so the control must hold at least one
            // chart when this object is created.
            m_chart        = m_chartControl.Charts[0];

            // A null video source is allowed. The paint callback then never draws a hairline, and
            // there is no frame event to repaint on.
            m_videoFileSource = videoFileSource;
            if (m_videoFileSource != null)
                m_videoFileSource.FrameArrived += new FrameEventHandler(videoFileSource_FrameArrived);
            
            m_hairLineStrokeStyle          = new NStrokeStyle(Color.Red);
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Manually set a (different) measurement.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        public void SetMeasurement(NZCActSActivityMeasurement measurement)
        {
            m_measurement = measurement;
        }
        #endregion


        #region Event handlers
        /// <summary>
        /// Called when a new frame has arrived on the video file source.
        /// </summary>
        /// <param name="e">Not used.</param>
        private void videoFileSource_FrameArrived(FrameEventArgs e)
        {
            // Repainting the control on every new frame makes OnAfterPaint run again, so the
            // hairline follows playback.
            m_chartControl.Invalidate();
        }
        #endregion


        #region INPaintCallback Members
        /// <summary>
        /// Implemented to comply with the INPaintCallback interface. It is not used.
        /// </summary>
        /// <param name="panel">Ignored.</param>
        /// <param name="eventArgs">Ignored.</param>
        public void OnBeforePaint(NPanel panel, NPanelPaintEventArgs eventArgs)
        {
        }

        /// <summary>
        /// This function is responsible for painting all bursts and the hairlines in the plot. It plots the
        /// hairline at the current position of the cursor in the plot.
        /// </summary>
        /// <param name="panel">Not used here.</param>
        /// <param name="eventArgs">The regular paint event args</param>
        public void OnAfterPaint(NPanel panel, NPanelPaintEventArgs eventArgs)
        {
            // Do not do anything while there is no measurement set.
            if (m_measurement != null)
            {
                // Without a video there is no current frame, and so no hairline.
                long currentFrame = m_videoFileSource != null ? m_videoFileSource.CurrentFrame : -1;
                // Calculate the hairline position in the chart.
                NPointF hairlinePoint = new NPointF();
                // Maps chart x values, counted in frames from the measurement start, to view
                // coordinates. The same transformation serves the hairline and every burst.
                NScale2DToViewTransformation scaleTransformation = new NScale2DToViewTransformation(m_chartControl.View.Context, m_chart, 2, 0);

                // The x value is relative to the measurement start. For example, StartFrame 100
                // and CurrentFrame 150 give x = 50. The point is computed even for -1 or
                // out-of-range frames, but it is only drawn when inside the measurement.
                scaleTransformation.Transform(new NVector2DD(currentFrame - m_measurement.StartFrame, 0), ref hairlinePoint);
                
                // Draw bursts as a bar over time.
                for (int i = 0; i < m_measurement.Bursts.Count; i++)
                {
                    // These are filled in by the transformation below, so they start as fresh
                    // points for each burst.
                    NPointF burstStart = new NPointF();
                    NPointF burstEnd = new NPointF();

                    // Correct the start and stop frame by the measurement start to make sure the measurement start is frame 0.
                    long burstStartFrame = m_measurement.Bursts[i].Item1 - m_measurement.StartFrame;
                    // Item2 is used as a length in frames and the end is inclusive. For example,
                    // Item1 250, StartFrame 100 and Item2 10 give frames 150 to 159. A one-frame
                    // burst has equal start and end, so its bar has zero width.
                    long burstEndFrame = burstStartFrame + m_measurement.Bursts[i].Item2 - 1;

                    scaleTransformation.Transform(new NVector2DD(burstStartFrame, 0), ref burstStart);
                    scaleTransformation.Transform(new NVector2DD(burstEndFrame, 0), ref burstEnd);
                                        
                    // The partly transparent fill (alpha 60 of 255) keeps the plotted data visible
                    // under the bar. The bar spans the full plot-area height from its top edge.
                    eventArgs.Graphics.PaintRectangle(new NColorFillStyle(Color.FromArgb(60,Color.Red)), new NStrokeStyle(Color.Transparent), new NRectangleF(burstStart.X, m_chart.PlotArea.RightTop.Y, burstEnd.X - burstStart.X, m_chart.PlotArea.Height));
                }

                // check if currentFrame is inside m_measurement
                if(currentFrame >= m_measurement.StartFrame && currentFrame <= m_measurement.StopFrame)
                { 
                    // paint the hair line
                    eventArgs.Graphics.DrawLine(m_hairLineStrokeStyle, new NPointF(hairlinePoint.X, m_chart.PlotArea.RightTop.Y), new NPointF(hairlinePoint.X, m_chart.PlotArea.Bottom));
                }
            }
        }
        #endregion
    }
}
