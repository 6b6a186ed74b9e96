using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("com.dorbeza.meposconnect.tests.OlderManagerLast", "MePOSConnect.Tests")]

namespace com.dorbeza.meposconnect.tests
{
    /// <summary>
    /// Runs the older manager's tests last: its instances keep polling for the hub on USB, and would
    /// read what the hub sends to the tests after them.
    /// </summary>
    public class OlderManagerLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName.EndsWith(typeof(OlderManagerTests).FullName));
        }
    }
}
