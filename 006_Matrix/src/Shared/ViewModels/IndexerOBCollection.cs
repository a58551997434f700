/*
 * Observable list of ViewModelBase<T> items over an entity type T, with settable Type and
 * ContextPropertyName values for callers.
 */
using System;
using System.Collections.ObjectModel;
using Matrix.Shared.Models;

namespace Matrix.Shared.ViewModels
{
    public class IndexerOBCollection<T> : ObservableCollection<ViewModelBase<T>> where T : EntityBase, new()
    {
        public Type Type { get; set; }
        public string ContextPropertyName { get; set; }
    }
}
