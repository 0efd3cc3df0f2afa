/*
 * Names the grid settings that the row style maps to selectors and property sets.
 */
namespace TELTATRO.CatapultResponsiveLayoutKit {
	public enum GridProperties {
		CellWidth,
		CellOffset,
		CellCentered,

		GutterWidth
	}
}
