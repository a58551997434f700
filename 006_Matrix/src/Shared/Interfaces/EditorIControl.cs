/*
 * Attribute that can be placed several times on a class or struct, each instance recording an
 * optional editor type, value type and view-model type, which callers read back through the three
 * getter methods.
 */
using System;

namespace Matrix.Shared.Interfaces
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public class EditorIControl : Attribute
    {
        private Type EditorType;
        private Type ValueType;
        private Type ViewModelType;
        int OrderingIndex;

        /// <summary>
        /// Every argument has a default, so an attribute with no arguments carries null types and
        /// an ordering index of 1.
        /// </summary>
        public EditorIControl(Type editorType = null, Type valueType = null, Type viewModelType = null, int orderingIndex = 1)
        {
            EditorType = editorType;
            ValueType = valueType;
            ViewModelType = viewModelType;
            OrderingIndex = orderingIndex;
        }

        public Type getEditorType()
        {
            return this.EditorType;
        }

        public Type getValueType()
        {
            return this.ValueType;
        }

        public Type getViewModelType()
        {
            return this.ViewModelType;
        }
    }
}
