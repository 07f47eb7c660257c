using System.Collections.Generic;

namespace Plugin.Iconize.Fonts
{
    /// <summary>
    /// Adds custom icons to Iconize.
    /// </summary>
    /// <seealso cref="Iconize.IconModule" />
    public sealed class CustomIconsModule : IconModule
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomIconsModule"/> class.
		/// </summary>
		public CustomIconsModule()
			: base("Custom Icons", "Custom Icons", "icomoon.ttf", CustomIcons.Icons)
		{
		}
	}

	/// <summary>
	/// This class contains the custom icons.
	/// </summary>
	public static class CustomIcons
	{
		static CustomIcons()
		{
			Icons = new List<IIcon>();

			Icons.Add("directed-arrow", '\ue900');
			Icons.Add("compass", '\ue904');
		}
		/// <summary>
		/// Gets the custom icons.
		/// </summary>
		/// <value>The custom icons.</value>
		public static IList<IIcon> Icons { get; }
	}
}
