/*
 * Picks the largest of three integers through pairwise comparisons.
 */
namespace LibUnderTest {
    public class Utility {
        public int Max(int a, int b, int c) {
            int max;
            if (a > b && a > c) {
                max = a;
            } else if (b >= c) {
                max = b;
            } else {
                max = c;
            }
            return max;
        }
    }
}
