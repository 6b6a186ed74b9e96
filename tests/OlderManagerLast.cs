using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("com.dorbeza.meposconnect.tests.OlderManagerLast", "MePOSConnect.Tests")]

namespace com.dorbeza.meposconnect.tests
{
    /// <summary>
    /// Runs the older manager's tests last: its instances keep polling for the hub on USB, and would
    /// read what the hub sends to the tests after them. For the same reason its USB test runs
    /// first among them: on a pseudo-terminal, unlike a Windows port, every instance opens the port,
    /// and their readers take each other's bytes.
    /// </summary>
    public class OlderManagerLast : ITestCollectionOrderer, ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases)
            where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => !t.TestMethod.Method.Name.Contains("Usb"));
        }

        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName.EndsWith(typeof(OlderManagerTests).FullName));
        }
    }
}
