/// <summary>
/// The robots' names.
/// </summary>
public class HurcNameSet {

	public static string[] NAMES = {
		"Andrew", "Bonnie", "Charley", "Danielle", "Earl", "Fiona", "Gaston", "Hermine",
		"Ivan", "Julia", "Karl", "Lisa", "Matthew", "Nicole", "Otto", "Paula",
		"Richard", "Shary", "Tomas", "Virginie", "Walter"
	};
}
