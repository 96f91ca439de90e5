/*
 * Builds a string by concatenating array elements chosen by an index list, in list order.
 */
namespace Rallania.Forms.Helpers {
  public static class Security {
    public static string Unify(string[] element, int[] segment) {
      var result = string.Empty;
      // Indices may repeat or reorder, so {"a","b","c"} with {2,0,2} gives "cac". An empty index
      // list returns an empty string, and an out-of-range index throws.
      foreach (var index in segment) result += element[index];
      return result;
    }
  }
}
