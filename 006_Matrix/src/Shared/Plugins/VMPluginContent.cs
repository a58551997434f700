/*
 * A generic content view model stores a typed value T as JSON in the Value of the current Content
 * and exposes it as CurrentValue. Switching Current deserializes its JSON, or a default when it is
 * blank or malformed. Each property change on CurrentValue reserializes it into Current.Value and
 * raises a static CurrentPropertyChanged event. Add seeds new contents with default JSON,
 * ResetCurrentConfiguration restores the default through GetDefaultConfiguration, and Dispose
 * detaches from and disposes the typed value.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;

namespace Matrix.Shared.Plugins
{
    public delegate void CurrentValuePropertyChanged(object sender, object newValue);

    public class VMPluginContent<T> : ContentsViewModel, IEditorViewProvider where T : EntityBase, new()
    {
        /// <summary>
        /// Because the field is static in a generic class, each closed type T has its own delegate,
        /// shared by every instance of that type.
        /// </summary>
        private static CurrentValuePropertyChanged currentPropertyChanged;
        private T _currentValue;
        private object currentParent;
        private string _editorViewFilePath;


        public T CurrentValue
        {
            get => _currentValue;
            set
            {
                // The setter moves the change handler from the old object to the new one. Removing
                // it before adding it keeps the handler attached at most once on the new value.
                if (_currentValue != value)
                {
                    var oldValue = _currentValue;
                    _currentValue = value;
                    OnPropertyChanged(oldValue);

                    if (oldValue != null)
                    {
                        oldValue.PropertyChanged -= CurrentValue_PropertyChanged;
                    }

                    if (value != null)
                    {
                        CurrentValue.PropertyChanged -= CurrentValue_PropertyChanged;
                        CurrentValue.PropertyChanged += CurrentValue_PropertyChanged;
                    }
                }
            }
        }

        public object CurrentParent
        {
            get => currentParent;
            set
            {
                if (currentParent != value)
                {
                    var oldValue = currentParent;
                    currentParent = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public string EditorViewFilePath
        {
            get => _editorViewFilePath;
            set
            {
                if (_editorViewFilePath != value)
                {
                    var oldValue = _editorViewFilePath;
                    _editorViewFilePath = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        /// <summary>
        /// Handlers receive changes from every instance of this T, with the view model as sender
        /// and the typed value as the argument. They stay referenced by the static field until
        /// removed.
        /// </summary>
        public static event CurrentValuePropertyChanged CurrentPropertyChanged
        {
            add
            {
                currentPropertyChanged += value;
            }
            remove
            {
                currentPropertyChanged -= value;
            }
        }


        public VMPluginContent() { }
        public VMPluginContent(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) :
            base(query, Includes, NoSetCurrent)
        {

        }

        /// <summary>
        /// The content created by the base is given the JSON of a fresh T before the current-change
        /// path runs, so its typed value starts from those defaults.
        /// </summary>
        public override Content Add(object item = null)
        {
            var result = base.Add(item);
            result.Value = JsonConvert.SerializeObject(new T());

            ForceCurrentChange();

            return result;
        }

        /// <summary>
        /// A null result from GetDefaultConfiguration makes the reset a no-op. Otherwise the
        /// default becomes CurrentValue, which attaches the change handler, and its JSON is written
        /// to Current.
        /// </summary>
        public void ResetCurrentConfiguration()
        {
            var defaultConf = GetDefaultConfiguration();

            if (defaultConf == null)
                return;

            CurrentValue = defaultConf;

            if (Current != null)
            {
                Current.Value = JsonConvert.SerializeObject(defaultConf);
            }
        }

        /// <summary>
        /// Blank or null content gets GetDefaultConfiguration. For content with a blank Value, that
        /// default is also written back as JSON, so the Value is no longer blank afterwards. A null
        /// content is left untouched.
        /// </summary>
        public void SetCurrentValue(Content content)
        {
            var currentValue = content != null && (!string.IsNullOrWhiteSpace(content.Value)) ?
                JsonConvert.DeserializeObject<T>(content.Value) : GetDefaultConfiguration();

            CurrentValue = currentValue;

            if (content != null && string.IsNullOrWhiteSpace(content.Value))
                content.Value = JsonConvert.SerializeObject(currentValue);
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            try
            {
                // Malformed JSON throws here. The fallback overwrites Current.Value with the JSON
                // of new T(), not of GetDefaultConfiguration, and reads it back.
                SetCurrentValue(Current);
            }
            catch (Exception)
            {
                var defaultValue = JsonConvert.SerializeObject(new T());
                Current.Value = defaultValue;

                CurrentValue =
                    Current == null || string.IsNullOrEmpty(Current.Value) ? default(T) :
                    JsonConvert.DeserializeObject<T>(Current.Value);
            }
        }

        /// <summary>
        /// Writes the full JSON first and then notifies static subscribers, so they observe
        /// Current.Value already updated.
        /// </summary>
        public virtual void CurrentValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Current != null)
                Current.Value = JsonConvert.SerializeObject(CurrentValue);
            currentPropertyChanged?.Invoke(this, CurrentValue);
        }

        public virtual T GetDefaultConfiguration()
        {
            return new T();
        }

        public override void OnPropertyCurrentChange(Content entity, string propertyName)
        {
            var propChanged = entity.ContentType;
            var current = Current?.ContentType;

            base.OnPropertyCurrentChange(entity, propertyName);
        }

        /// <summary>
        /// The handler is removed before CurrentValue is disposed, so no change raised during
        /// disposal writes into Current or reaches the static event.
        /// </summary>
        public override void Dispose()
        {
            if (CurrentValue != null)
            {
                CurrentValue.PropertyChanged -= CurrentValue_PropertyChanged;
                CurrentValue.Dispose();
            }
            base.Dispose();
        }
    }
}
