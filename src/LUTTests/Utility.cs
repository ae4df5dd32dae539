/*
 * Unit tests check that Utility.Max returns the largest of three integers when that value sits
 * first, second, or third.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibUnderTest.Tests {
    [TestClass()]
    public class UtilityTests {
        /// <summary>
        /// One shared instance serves every test, since Max keeps no state.
        /// </summary>
        Utility utility = new Utility();

        [TestMethod()]
        public void MaxFirst() => Assert.AreEqual(6, utility.Max(6, 2, 3));

        [TestMethod()]
        public void MaxSecond() => Assert.AreEqual(23, utility.Max(8, 23, 17));

        [TestMethod()]
        public void MaxThird() => Assert.AreEqual(267, utility.Max(137, 128, 267));
    }
}
