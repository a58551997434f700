/*
 * Describes one edit to an entity of type T: the editing status, the entity itself, optional
 * before and after values, an optional element name and a version number. Three constructors set
 * more or fewer of these fields. Equality and hashing use only Status, Data and Version.
 */
using Matrix.Shared.Enums;
using System.Collections.Generic;

namespace Matrix.Shared.Models
{
    public class EntityAction<T>
    {
        public EntityAction(EntityEditingStatus status, T data, uint version)
        {
            Status = status;
            Data = data;
            Version = version;
        }

        public EntityAction(EntityEditingStatus status, T data, object prevData, object newData, uint version)
        {
            Status = status;
            Data = data;
            PrevData = prevData;
            NewData = newData;
            Version = version;
        }

        public EntityAction(EntityEditingStatus status, T data, object prevData, object newData, uint version, string specifiedElement)
        {
            Status = status;
            Data = data;
            PrevData = prevData;
            NewData = newData;
            Version = version;
            SpecifiedElement = specifiedElement;
        }
        public EntityEditingStatus Status { get; set; }

        public T Data { get; set; }
        public string SpecifiedElement { get; set; }
        public object PrevData { get; set; }
        public object NewData { get; set; }
        public uint Version { get; set; }


        public override bool Equals(object obj)
        {
            // PrevData, NewData and SpecifiedElement are ignored here. Two actions that differ
            // only in those fields count as equal. Data is compared with T's default comparer, so
            // two null Data values match.
            return obj is EntityAction<T> action &&
                   Status == action.Status &&
                   EqualityComparer<T>.Default.Equals(Data, action.Data) &&
                   Version == action.Version;
        }

        public override int GetHashCode()
        {
            // Mixes the same three fields that Equals compares, using multiply-by-397 and XOR, so
            // equal actions get equal hashes. A null Data adds 0.
            int hashCode = Status.GetHashCode();
            hashCode = hashCode * 397 ^ EqualityComparer<T>.Default.GetHashCode(Data);
            hashCode = hashCode * 397 ^ Version.GetHashCode();
            return hashCode;
        }
    }
}
