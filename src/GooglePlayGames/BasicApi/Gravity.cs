namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// Gravity for use by Views to help position contents.
	/// </summary>
	public enum Gravity
	{

		/// <summary>
		/// Place text against the top edge of the view.
		/// </summary>
		TOP = 48,

		/// <summary>
		/// Place text against the bottom edge of the view.
		/// </summary>
		BOTTOM = 80,

		/// <summary>
		/// Place text against the left edge of the view.
		/// </summary>
		LEFT = 3,

		/// <summary>
		/// Place text against the right edge of the view.
		/// </summary>
		RIGHT = 5,

		/// <summary>
		/// Place the object in the center of its container in the horizontal axis,
		/// not changing its size.
		/// </summary>
		CENTER_HORIZONTAL = 1,
	}
}
