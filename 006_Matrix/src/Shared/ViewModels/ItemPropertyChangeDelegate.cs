/*
 * Change callback that carries an old entity, a new entity and the property name.
 */
using Matrix.Shared.Models;

namespace Matrix.Shared.ViewModels
{
    public delegate void ItemPropertyChangeDelegate(EntityBase oldEntity, EntityBase newEntity, string propertyName);
}
