// Input for the module: a native test class and NUnit fixtures with categories.
using System;
using DecisionsFramework.Utilities.FrameworkUnitTests;
using NUnit.Framework;

namespace Samples
{
    public class Words : IUnitTest
    {
        /// <summary>
        /// Words implements IUnitTest, so its public, parameterless void methods run natively. The
        /// exception message thrown by Broken becomes its failure text.
        /// </summary>
        public void Upper() { if ("a".ToUpper() != "A") throw new Exception("not upper"); }
        public void Broken() { throw new InvalidOperationException("broken"); }
    }

    [TestFixture, Category("Fast")]
    public class Numbers
    {
        private int start;
        [SetUp] public void Begin() { start = 1; }
        /// <summary>
        /// SetUp runs before each case, so start is 1, and 1 + n &gt; n passes for both 1 and 2.
        /// </summary>
        [TestCase(1), TestCase(2)] public void Add(int n) { Assert.That(start + n, Is.GreaterThan(n)); }
        [Test, Category("AutoRun")] public void Auto() { }
    }

    [TestFixture]
    public class Dates
    {
        /// <summary>
        /// 2025 is not a leap year, so this always fails with that message.
        /// </summary>
        [Test, Category("Slow")] public void Leap() { if (!DateTime.IsLeapYear(2025)) Assert.Fail("2025 is not leap"); }
    }
}
