/*
 * Wraps a type and its EditorIControl attribute into an IControlInfo record.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Matrix
{
    public static class ExtensionConvert
    {
        public static IControlInfo ConvertToIControl(this EditorIControl att, Type type)
        {
            // Descriptions gathers the type's Description attributes; ShortName is Type.Name,
            // without namespace.
            return new IControlInfo { Type = type, SourceType = att.getValueType(), EditorType = att.getEditorType(), ViewModelType = att.getViewModelType(), Descriptions = new ObservableCollection<Description>(type.GetCustomAttributes<Description>()), ShortName = type.Name };
        }
    }
}
