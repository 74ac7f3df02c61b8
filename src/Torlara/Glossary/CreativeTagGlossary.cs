/*
 * A fixed list of fourteen tags: seven middle parts, each appearing once with the _N suffix and
 * once with the _A suffix.
 */
namespace Torlara.Glossary
{
	internal class CreativeTagGlossary
	{
		internal static string[] tags = new string[] {
			"R_1x1_N",
			"R_6x5_N",
			"R_6x1_N",
			"R_2x1_N",
			"R_2x3_N",
			"R_3x1_N",
			"R_1x3_N",
			"R_1x1_A",
			"R_6x5_A",
			"R_6x1_A",
			"R_2x1_A",
			"R_2x3_A",
			"R_3x1_A",
			"R_1x3_A"
		};
	}
}
