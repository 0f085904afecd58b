/// <summary>
/// Inserts a comma every three digits from the right, after any leading minus: "-1234" becomes
/// "-1,234".
/// </summary>
public static class NoUtil {

	public static string GetComaSeperatedValue(string inValue) {

		int tSignLength = inValue.StartsWith("-") ? 1 : 0;
		string outValue = inValue;

		for (int i = inValue.Length - 3; i > tSignLength; i -= 3) {

			outValue = outValue.Insert(i, ",");
		}

		return outValue;
	}
}
