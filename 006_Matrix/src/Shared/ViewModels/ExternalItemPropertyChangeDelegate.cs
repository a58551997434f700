/*
 * Change callback that carries one entity, its old and new values, and the property name.
 */
using Matrix.Shared.Models;

namespace Matrix.Shared.ViewModels
{
    public delegate void ExternalItemPropertyChangeDelegate(EntityBase Entity, object oldValue, object newValue, string propertyName);
}
