using System.Collections.Generic;

namespace DG.Utils {
    /// <summary>An ordered list of texts.</summary>
    public class CoStrings : List<string> { }

    /// <summary>An ordered list of IDs.</summary>
    public class CoLongs : List<int> { }
}
