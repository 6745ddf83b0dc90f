using System.Collections.Generic;

namespace Brimerix.UiCommon
{
    public interface IVersionParser
    {
        List<int> Parse(string version);
    }
}
