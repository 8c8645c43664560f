using System.Drawing;
using System.Xml.Serialization;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
	/// <summary>
	/// The experiment's burst-detection settings and drawing preferences
	/// </summary>
	public class NZCActSActivitySettings
	{
		/// <summary>
		/// A burst starts where the activity reaches this value
		/// </summary>
		public double ActivityOnsetThreshold { get; set; } = 3.0;

		/// <summary>
		/// A burst ends where the activity falls below this value
		/// </summary>
		public double ActivityOffsetThreshold { get; set; } = 1.5;

		/// <summary>
		/// Bursts closer than this number of frames are merged
		/// </summary>
		public int MinimimumInterPeaksInterval { get; set; } = 5;

		/// <summary>
		/// Bursts shorter than this number of frames are dropped
		/// </summary>
		public int MinimumPeakDuration { get; set; } = 3;

		/// <summary>
		/// The colour the shapes are drawn in
		/// </summary>
		[XmlIgnore]
		public Color ShapeColor { get; set; } = Color.Yellow;

		/// <summary>
		/// ShapeColor as stored in the experiment file
		/// </summary>
		public int ShapeColorArgb
		{
			get { return ShapeColor.ToArgb(); }
			set { ShapeColor = Color.FromArgb(value); }
		}

		/// <summary>
		/// Whether adding several subjects for a drawn shape also draws template shapes for them
		/// </summary>
		public bool DrawTemplateShapes { get; set; } = true;
	}
}
