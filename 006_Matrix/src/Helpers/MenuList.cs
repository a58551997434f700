/*
 * An untyped list of objects with no added members.
 */
using System.Collections.Generic;

namespace Matrix.Helpers
{
    public class MenuList : List<object>
    {
        public MenuList()
        {
        }
    }
}
