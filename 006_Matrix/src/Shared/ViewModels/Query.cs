/*
 * Models a filter form. Each Query is one line: a property name, a Comparison, an enabled flag and
 * whether it joins with OR. Query<T> keeps such lines next to Value, a sample T whose current
 * property values serve as the operands. When Value reports a change to a property with an enabled
 * line, or a line is looked up by name, Action runs with that property name. GetExpression folds
 * the enabled lines into one predicate over T.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Matrix.Shared.Models;

namespace Matrix.Shared.ViewModels
{
    public class Query : INotifyPropertyChanged
    {
        private bool _Enabled;
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                bool edited = (!Equals(_Enabled, value));
                bool oldValue = _Enabled;
                _Enabled = value;
                if (edited)
                {
                    OnPropertyChanged();
                }
            }
        }
        private string _PropertyName;
        public string PropertyName
        {
            get { return _PropertyName; }
            set
            {
                bool edited = _PropertyName != value;
                string oldValue = _PropertyName;
                _PropertyName = value;
                if (edited)
                {
                    OnPropertyChanged();
                }
            }
        }
        private Comparison _FilterType;
        public Comparison FilterType
        {
            get { return _FilterType; }
            set
            {
                bool edited = (!Equals(_FilterType, value));
                Comparison oldValue = _FilterType;
                _FilterType = value;
                if (edited)
                {
                    OnPropertyChanged();
                }
            }
        }
        private bool _IsOr;
        public bool IsOr
        {
            get { return _IsOr; }
            set
            {
                bool edited = (!Equals(_IsOr, value));
                bool oldValue = _IsOr;
                _IsOr = value;
                if (edited)
                {
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
    }

    public class Query<T> : ObservableCollection<Query>, INotifyPropertyChanged where T : EntityBase, INotifyPropertyChanged, new()
    {
        private T _Value;

        public Action<Query<T>, string> Action { get; set; }

        /// <summary>
        /// With INotifyPropertyChanged listed again, subscribers through the interface get this
        /// public event, which is raised only through OnPropertyChanged here; the collection's own
        /// Count and indexer notifications stay on the hidden base event.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get
            {
                return _Value;
            }
            set
            {
                var props = typeof(T).GetProperties();
                var pEh = new PropertyChangedEventHandler((sender, e) =>
                {

                    // Changes to properties without an enabled line never reach Action.
                    if (this.Any(a => a.Enabled && a.PropertyName == e.PropertyName))
                    {
                        Action?.Invoke(this, e.PropertyName);
                    }


                });
                // Runs on every assignment: one disabled Equal line per public property of T is
                // appended.
                foreach (var p in props.Select(s => new Query() { PropertyName = s.Name, FilterType = Comparison.Equal }))
                {
                    this.Add(p);
                }
                _Value = value;
                _Value.RemovePropertyChangedHandler(pEh);
                _Value.PropertyChanged -= pEh;
                _Value.PropertyChanged += pEh;
                OnPropertyChanged();
            }
        }
        public Query(Action<Query<T>, string> action, T defaultValue)
        {
            Action = action;
            // A null default becomes a new T, so Value is never null after construction.
            Value = defaultValue ?? new T();
        }

        public Expression<Func<T, bool>> GetExpression()
        {
            // With no enabled lines, the result stays this always-true predicate.
            Expression<Func<T, bool>> del = x => true;
            var lines = this.Where(w => w.Enabled);
            foreach (var q in lines)
            {
                // Each line compares x's property with the same property of Value. Lines are
                // joined with Or when IsOr is set and with And otherwise, left to right. For
                // example, Name Equal with Value.Name "Ann" adds Utility.Equal(x.Name, "Ann"), and
                // a null value in Value adds an always-true term.
                del = del.Add(Utility.GetExpression<T>(q.PropertyName, Value.GetType().GetProperty(q.PropertyName).GetValue(Value), q.FilterType.ToString()), !q.IsOr);
            }
            return del;
        }

        public Query this[string propertyname]
        {
            get
            {
                return GetViewModel(propertyname);
            }
            set
            {
                GetViewModel(propertyname);
            }
        }
        /// <summary>
        /// Returns the line for propertyName, adding a disabled Equal line when T has such a
        /// property, or null when it has not. Action fires whenever a line for the name exists, so
        /// even a read through the indexer triggers it.
        /// </summary>
        public Query GetViewModel(string propertyName)
        {
            var query = this.FirstOrDefault(f => f.PropertyName == propertyName);
            if (query == null && typeof(T).GetProperty(propertyName) != null)
            {
                query = new Query() { PropertyName = propertyName, FilterType = Comparison.Equal };
                this.Add(query);
            }
            if (this.Any(a => a.PropertyName == propertyName))
            {
                Action?.Invoke(this, propertyName);
            }
            return query;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
    }
}
