/*
 * Carries one property change of an entity: the property name plus its old and new values.
 */
using Matrix.Shared.Models;

namespace Matrix.Shared.ViewModels
{
    public class ParentNotifierEventargs
    {
        public EntityBase Entity { get; set; }
        public object NewValue { get; set; }
        public object OldValue { get; set; }
        public string PropertyName { get; set; }
    }
}
