/*
 * Contract for jump data: a jump kind, a reverse flag, a base id, and settable target, browse-list
 * and browse-dictionary collections keyed by string.
 */
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using System.Collections.Generic;

namespace Matrix.Shared.Plugins.Jump
{
    public interface IJump
    {
        JumpType JumpType { get; set; }
        bool Reverse { get; set; }
        string BaseJumpId { get; set; }
        Dictionary<string, string> TargetIdsList { get; set; }
        List<string> BrowseToNextContainersList { get; set; }
        Dictionary<string, string> BrowseDictionary { get; set; }
    }
}
