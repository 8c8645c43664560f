using System;
using System.Drawing;

namespace Melbelor.ZAF.Base.UI.DataClasses_1
{
	/// <summary>
	/// Carries the colour the user selected for the shapes
	/// </summary>
	public class ColorSelectedArg : EventArgs
	{
		/// <summary>
		/// Creates the argument for the given colour
		/// </summary>
		public ColorSelectedArg( Color color )
		{
			Color = color;
		}

		/// <summary>
		/// The selected colour
		/// </summary>
		public Color Color { get; private set; }
	}
}
