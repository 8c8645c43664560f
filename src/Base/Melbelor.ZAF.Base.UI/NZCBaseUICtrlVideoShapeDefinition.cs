using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.Base.UI.DataClasses_1;
using Melbelor.ZAF.Text;
using Melbelor.ZAF.VideoSource;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Melbelor.ZAF.Base.UI
{
	/// <summary>
	/// Handles an event about one shape
	/// </summary>
	public delegate void ShapeEventHandler( NZCBaseSShapeBase e );

	/// <summary>
	/// Handles the duplication of a shape
	/// </summary>
	public delegate void ShapeDuplicatedEventHandler( NZCBaseSShapeBase shapeOriginal, NZCBaseSShapeBase shapeDuplicate );

	/// <summary>
	/// Lets the handler decide whether a shape is drawn
	/// </summary>
	public delegate void IsShapeVisibleEventHandler( NZCBaseSShapeBase e, ref bool bVisible );

	/// <summary>
	/// Shows the video frame with the shapes drawn on it and lets the user draw, select and move shapes
	/// </summary>
	public class NZCBaseUICtrlVideoShapeDefinition : UserControl
	{
		#region Private

		private class CanvasPanel : Panel
		{
			public CanvasPanel()
			{
				DoubleBuffered = true;
				ResizeRedraw = true;
			}
		}

		private const float m_fZoomStep = 1.25f;

		private ToolStrip m_toolStrip;
		private List<ToolStripButton> m_lstToolButtons = new List<ToolStripButton>();
		private ToolStripButton m_btnColor;
		private ToolStripItem[] m_arrZoomItems;
		private ToolStripLabel m_lblZoom;
		private CanvasPanel m_pnlCanvas;

		private Bitmap m_bmpImage;
		private NZCVsrcSVideoFileSource m_source;
		private List<NZCBaseSShapeBase> m_lstShapes = new List<NZCBaseSShapeBase>();
		private NZCBaseSShapeBase m_shapeSelected;
		private Color m_clrShape = Color.Yellow;

		private float m_fZoom = 1;
		private bool m_bFitToWindow = true;
		private bool m_bShowZoomButtons = true;
		private bool m_bEditEnabled = true;

		private bool m_bLimitUpdates;
		private int m_iEveryNthFrame = 1;
		private int m_iFrameCounter;

		private bool m_bMoving;
		private bool m_bDrawing;
		private Point m_ptDragStart;
		private Size m_szMoveOffset;
		private Rectangle m_rcRubberBand;

		#endregion Private

		#region Events

		/// <summary>
		/// Raised when the user has drawn a new shape
		/// </summary>
		public event ShapeEventHandler ShapeCreated;

		/// <summary>
		/// Raised when the user has moved a shape
		/// </summary>
		public event ShapeEventHandler ShapeModified;

		/// <summary>
		/// Raised when the user has duplicated the selected shape
		/// </summary>
		public event ShapeDuplicatedEventHandler ShapeDuplicated;

		/// <summary>
		/// Asked for each shape before it is drawn
		/// </summary>
		public event IsShapeVisibleEventHandler IsShapeVisible;

		/// <summary>
		/// Raised when the user has picked a new shape colour
		/// </summary>
		public event EventHandler<ColorSelectedArg> ShapeColorSelected;

		#endregion Events

		/// <summary>
		/// Creates the control with its tool strip and drawing area
		/// </summary>
		public NZCBaseUICtrlVideoShapeDefinition()
		{
			m_pnlCanvas = new CanvasPanel() { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Black, Cursor = Cursors.Cross };
			m_pnlCanvas.Paint += m_pnlCanvas_Paint;
			m_pnlCanvas.MouseDown += m_pnlCanvas_MouseDown;
			m_pnlCanvas.MouseMove += m_pnlCanvas_MouseMove;
			m_pnlCanvas.MouseUp += m_pnlCanvas_MouseUp;
			m_pnlCanvas.Resize += ( s, e ) => UpdateZoomPercentage();

			m_btnColor = new ToolStripButton(NZCTxtStrings.Color, null, btnColor_Click);
			m_lblZoom = new ToolStripLabel();
			m_arrZoomItems = new ToolStripItem[] {
				new ToolStripSeparator(),
				new ToolStripButton("+", null, ( s, e ) => SetZoom(false, m_fZoom * m_fZoomStep)) { ToolTipText = NZCTxtStrings.ZoomIn },
				new ToolStripButton("-", null, ( s, e ) => SetZoom(false, m_fZoom / m_fZoomStep)) { ToolTipText = NZCTxtStrings.ZoomOut },
				new ToolStripButton(NZCTxtStrings.Fit, null, ( s, e ) => SetZoom(true, m_fZoom)) { ToolTipText = NZCTxtStrings.FitToWindow },
				m_lblZoom };

			m_toolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
			m_toolStrip.Items.Add(new ToolStripSeparator());
			m_toolStrip.Items.Add(m_btnColor);
			m_toolStrip.Items.Add(new ToolStripButton(NZCTxtStrings.Duplicate, null, btnDuplicate_Click));
			m_toolStrip.Items.AddRange(m_arrZoomItems);

			Controls.Add(m_pnlCanvas);
			Controls.Add(m_toolStrip);
			UpdateColorButton();
		}

		#region Properties

		/// <summary>
		/// The colour the shapes are drawn with
		/// </summary>
		public Color ShapeColor
		{
			get { return m_clrShape; }
			set
			{
				m_clrShape = value;
				UpdateColorButton();
				m_pnlCanvas.Invalidate();
			}
		}

		/// <summary>
		/// Index of the checked drawing-tool button; -1 when none
		/// </summary>
		public int SelectedToolStripButtonIndex
		{
			get { return m_lstToolButtons.FindIndex(btn => btn.Checked); }
			set
			{
				for ( int i = 0; i < m_lstToolButtons.Count; i++ )
					m_lstToolButtons[ i ].Checked = i == value;
			}
		}

		/// <summary>
		/// Whether the zoom buttons and the zoom percentage are shown
		/// </summary>
		public bool ShowZoomButtons
		{
			get { return m_bShowZoomButtons; }
			set
			{
				m_bShowZoomButtons = value;
				foreach ( ToolStripItem item in m_arrZoomItems )
					item.Visible = value;
			}
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Adds a drawing-tool button and returns its index among the tool buttons
		/// </summary>
		public int AddToolStripButton( ShapeType shapeType, string strText, bool bChecked )
		{
			ToolStripButton btn = new ToolStripButton(strText) { Tag = shapeType, Checked = bChecked };
			int iIndex = m_lstToolButtons.Count;
			btn.Click += ( s, e ) => SelectedToolStripButtonIndex = iIndex;
			m_lstToolButtons.Add(btn);
			m_toolStrip.Items.Insert(iIndex, btn);
			return iIndex;
		}

		/// <summary>
		/// Re-fits the image when in fit mode and updates the zoom percentage
		/// </summary>
		public void UpdateZoomPercentage()
		{
			if ( m_bmpImage != null && m_bFitToWindow )
				m_fZoom = Math.Min((float)m_pnlCanvas.Width / m_bmpImage.Width, (float)m_pnlCanvas.Height / m_bmpImage.Height);

			m_pnlCanvas.AutoScrollMinSize = m_bmpImage == null || m_bFitToWindow ? Size.Empty
				: new Size((int)( m_bmpImage.Width * m_fZoom ), (int)( m_bmpImage.Height * m_fZoom ));
			m_lblZoom.Text = string.Format("{0}%", (int)Math.Round(m_fZoom * 100));
			m_pnlCanvas.Invalidate();
		}

		/// <summary>
		/// Replaces the shapes shown; the list itself is kept and receives new shapes
		/// </summary>
		public void SetShapes( List<NZCBaseSShapeBase> lstShapes )
		{
			m_lstShapes = lstShapes;
			m_shapeSelected = null;
			m_pnlCanvas.Invalidate();
		}

		/// <summary>
		/// Removes all shapes
		/// </summary>
		public void ClearShapes()
		{
			SetShapes(new List<NZCBaseSShapeBase>());
		}

		/// <summary>
		/// Removes one shape
		/// </summary>
		public void DeleteShape( NZCBaseSShapeBase shape )
		{
			m_lstShapes.Remove(shape);
			if ( m_shapeSelected == shape )
				m_shapeSelected = null;
			m_pnlCanvas.Invalidate();
		}

		/// <summary>
		/// Returns a copy of the frame shown, or null when there is none
		/// </summary>
		public Bitmap GetImageClone()
		{
			return m_bmpImage == null ? null : CloneBitmap(m_bmpImage);
		}

		/// <summary>
		/// Shows the frames of the given source; null clears the image
		/// </summary>
		public void SetVideoFileSource( NZCVsrcSVideoFileSource source )
		{
			UnsubscribeFromVideoSource();
			m_source = source;
			if ( source != null )
				source.FrameArrived += m_source_FrameArrived;
		}

		/// <summary>
		/// Stops showing the frames of the current source, and its last frame
		/// </summary>
		public void UnsubscribeFromVideoSource()
		{
			if ( m_source != null )
				m_source.FrameArrived -= m_source_FrameArrived;
			m_source = null;
			SwapImage(null);
		}

		/// <summary>
		/// While bLimit, shows only every n-th arriving frame
		/// </summary>
		public void SetLimitFrameArrivedUpdates( bool bLimit, int iEveryNthFrame )
		{
			m_bLimitUpdates = bLimit;
			m_iEveryNthFrame = Math.Max(1, iEveryNthFrame);
			m_iFrameCounter = 0;
		}

		/// <summary>
		/// Enables or disables the tool strip and editing with the mouse
		/// </summary>
		public void EnableControls( bool bEnable )
		{
			m_toolStrip.Enabled = bEnable;
			m_bEditEnabled = bEnable;
			m_bMoving = m_bDrawing = false;
			m_szMoveOffset = Size.Empty;
			m_pnlCanvas.Invalidate();
		}

		#endregion Public Methods

		#region Event Handlers

		private void m_source_FrameArrived( FrameEventArgs e )
		{
			if ( m_bLimitUpdates && m_iFrameCounter++ % m_iEveryNthFrame != 0 )
				return;

			Bitmap bmp = CloneBitmap(e.Frame);
			if ( IsHandleCreated )
				BeginInvoke((Action)( () => SwapImage(bmp) ));
			else
				SwapImage(bmp);
		}

		private void m_pnlCanvas_Paint( object sender, PaintEventArgs e )
		{
			if ( m_bmpImage == null )
				return;

			Graphics g = e.Graphics;
			Point ptScroll = m_pnlCanvas.AutoScrollPosition;
			g.DrawImage(m_bmpImage, ptScroll.X, ptScroll.Y, m_bmpImage.Width * m_fZoom, m_bmpImage.Height * m_fZoom);

			g.SmoothingMode = SmoothingMode.AntiAlias;
			using ( Pen pen = new Pen(m_clrShape, 2) )
			using ( Pen penSelected = new Pen(m_clrShape, 3) { DashStyle = DashStyle.Dash } )
			using ( Brush brush = new SolidBrush(m_clrShape) )
			{
				foreach ( NZCBaseSShapeBase shape in m_lstShapes )
				{
					if ( !IsVisible(shape) )
						continue;

					Rectangle rc = shape.ShapeBounds;
					if ( shape == m_shapeSelected )
						rc.Offset(m_szMoveOffset.Width, m_szMoveOffset.Height);
					RectangleF rcScreen = ToScreen(rc);
					g.DrawEllipse(shape == m_shapeSelected ? penSelected : pen, rcScreen);
					if ( !string.IsNullOrEmpty(shape.Label) )
						g.DrawString(shape.Label, Font, brush, rcScreen.Location);
				}

				if ( m_bDrawing )
					g.DrawEllipse(penSelected, ToScreen(m_rcRubberBand));
			}
		}

		private void m_pnlCanvas_MouseDown( object sender, MouseEventArgs e )
		{
			if ( e.Button != MouseButtons.Left || !m_bEditEnabled || m_bmpImage == null )
				return;

			m_ptDragStart = ToVideo(e.Location);
			m_shapeSelected = m_lstShapes.FindLast(shape => IsVisible(shape) && HitTest(shape, m_ptDragStart));
			m_bMoving = m_shapeSelected != null;
			m_bDrawing = !m_bMoving && SelectedToolStripButtonIndex >= 0;
			m_rcRubberBand = Rectangle.Empty;
			m_pnlCanvas.Invalidate();
		}

		private void m_pnlCanvas_MouseMove( object sender, MouseEventArgs e )
		{
			if ( !m_bMoving && !m_bDrawing )
				return;

			Point pt = ToVideo(e.Location);
			if ( m_bMoving )
			{
				Rectangle rc = m_shapeSelected.ShapeBounds;
				m_szMoveOffset = new Size(
					Clamp(pt.X - m_ptDragStart.X, -rc.X, m_bmpImage.Width - 1 - rc.Right),
					Clamp(pt.Y - m_ptDragStart.Y, -rc.Y, m_bmpImage.Height - 1 - rc.Bottom));
			}
			else
				m_rcRubberBand = Rectangle.FromLTRB(Math.Min(pt.X, m_ptDragStart.X), Math.Min(pt.Y, m_ptDragStart.Y),
					Math.Max(pt.X, m_ptDragStart.X), Math.Max(pt.Y, m_ptDragStart.Y));
			m_pnlCanvas.Invalidate();
		}

		private void m_pnlCanvas_MouseUp( object sender, MouseEventArgs e )
		{
			if ( e.Button != MouseButtons.Left )
				return;

			m_pnlCanvas_MouseMove(sender, e);
			bool bMoved = m_bMoving && m_szMoveOffset != Size.Empty;
			bool bCreated = m_bDrawing && m_rcRubberBand.Width >= 4 && m_rcRubberBand.Height >= 4;
			Size szOffset = m_szMoveOffset;
			m_bMoving = m_bDrawing = false;
			m_szMoveOffset = Size.Empty;
			m_pnlCanvas.Invalidate();

			if ( bMoved )
			{
				m_shapeSelected.ApplyOffset(szOffset);
				ShapeModified?.Invoke(m_shapeSelected);
			}
			else if ( bCreated )
			{
				NZCBaseSShapeBase shape = new NZCBaseSShapeEllipse(string.Empty, m_rcRubberBand);
				m_lstShapes.Add(shape);
				ShapeCreated?.Invoke(shape);
			}
		}

		private void btnColor_Click( object sender, EventArgs e )
		{
			using ( ColorDialog dlg = new ColorDialog() { Color = m_clrShape } )
			{
				if ( dlg.ShowDialog(this) != DialogResult.OK )
					return;

				ShapeColor = dlg.Color;
				ShapeColorSelected?.Invoke(this, new ColorSelectedArg(dlg.Color));
			}
		}

		private void btnDuplicate_Click( object sender, EventArgs e )
		{
			NZCBaseSShapeBase shapeOriginal = m_shapeSelected;
			if ( shapeOriginal == null )
				return;

			NZCBaseSShapeBase shapeDuplicate = shapeOriginal.Clone();
			shapeDuplicate.ApplyOffset(new Size(20, 20));
			m_lstShapes.Add(shapeDuplicate);
			m_shapeSelected = shapeDuplicate;
			m_pnlCanvas.Invalidate();
			ShapeDuplicated?.Invoke(shapeOriginal, shapeDuplicate);
		}

		#endregion Event Handlers

		#region Helpers

		private void SwapImage( Bitmap bmp )
		{
			Bitmap bmpOld = m_bmpImage;
			m_bmpImage = bmp;
			bmpOld?.Dispose();
			UpdateZoomPercentage();
		}

		private void SetZoom( bool bFitToWindow, float fZoom )
		{
			m_bFitToWindow = bFitToWindow;
			m_fZoom = Math.Max(0.05f, Math.Min(fZoom, 16));
			UpdateZoomPercentage();
		}

		private void UpdateColorButton()
		{
			Bitmap bmp = new Bitmap(16, 16);
			using ( Graphics g = Graphics.FromImage(bmp) )
				g.Clear(m_clrShape);
			m_btnColor.Image?.Dispose();
			m_btnColor.Image = bmp;
		}

		private bool IsVisible( NZCBaseSShapeBase shape )
		{
			bool bVisible = true;
			IsShapeVisible?.Invoke(shape, ref bVisible);
			return bVisible;
		}

		private static bool HitTest( NZCBaseSShapeBase shape, Point pt )
		{
			Rectangle rc = shape.ShapeBounds;
			double dX = ( pt.X - rc.X - rc.Width / 2.0 ) / Math.Max(1, rc.Width / 2.0);
			double dY = ( pt.Y - rc.Y - rc.Height / 2.0 ) / Math.Max(1, rc.Height / 2.0);
			return dX * dX + dY * dY <= 1;
		}

		private Point ToVideo( Point pt )
		{
			Point ptScroll = m_pnlCanvas.AutoScrollPosition;
			return new Point(
				Clamp((int)( ( pt.X - ptScroll.X ) / m_fZoom ), 0, m_bmpImage.Width - 1),
				Clamp((int)( ( pt.Y - ptScroll.Y ) / m_fZoom ), 0, m_bmpImage.Height - 1));
		}

		private RectangleF ToScreen( Rectangle rc )
		{
			Point ptScroll = m_pnlCanvas.AutoScrollPosition;
			return new RectangleF(rc.X * m_fZoom + ptScroll.X, rc.Y * m_fZoom + ptScroll.Y, rc.Width * m_fZoom, rc.Height * m_fZoom);
		}

		private static int Clamp( int iValue, int iMin, int iMax )
		{
			return Math.Max(iMin, Math.Min(iValue, iMax));
		}

		private static Bitmap CloneBitmap( Bitmap bmp )
		{
			return bmp.Clone(new Rectangle(Point.Empty, bmp.Size), bmp.PixelFormat);
		}

		#endregion Helpers

		/// <summary>
		/// Stops listening to the video source and releases the image
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				UnsubscribeFromVideoSource();
				m_bmpImage?.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
