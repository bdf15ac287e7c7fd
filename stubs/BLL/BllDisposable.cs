// Stand-in for the suite's BLL library: the disposable base class that Ageingdetails derives
// from. It holds nothing, so disposing it has nothing to release.
using System;

namespace BLL
{
    public class BllDisposable : IDisposable
    {
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
