// Stand-in for the UWP XAML compiler's other half of XamlTypeInfoProvider (XamlTypeInfo.g.cs, generated beside
// Matrix_UWP_XamlTypeInfo.g.cs): its type table, and the activators and collection adders the type descriptions name.
// The table lists the head's own types and their bases; the platform types further on are not in it (nothing parses XAML
// here, so nothing asks for them).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using Syncfusion.UI.Xaml.RichTextBoxAdv;

namespace Matrix.UWP.Matrix_UWP_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// Type names as a lookup gives them, in the same order as _typeTable: the entry at index i
        /// names the type at index i there, and the numbers in the Activate_ and VectorAdd_ method
        /// names are these indices. Generic types are written in backtick form, and object is
        /// stored as plain "Object".
        /// </summary>
        readonly string[] _typeNameTable =
        {
            "Matrix.UWP.BlankPage1", "Windows.UI.Xaml.Controls.Page", "Windows.UI.Xaml.Controls.UserControl",
            "Xamarin.Forms.Platform.UWP.WindowsPage", "Xamarin.Forms.Platform.UWP.WindowsBasePage", "Matrix.UWP.MainPage",
            "Matrix.UWP.CustomControls.SfRichTextBoxAdvExtension", "Syncfusion.UI.Xaml.RichTextBoxAdv.SfRichTextBoxAdv",
            "Windows.UI.Xaml.Controls.Control", "Syncfusion.UI.Xaml.RichTextBoxAdv.DocumentAdv", "Syncfusion.UI.Xaml.RichTextBoxAdv.CompositeNode",
            "Syncfusion.UI.Xaml.RichTextBoxAdv.Node", "Syncfusion.UI.Xaml.RichTextBoxAdv.BaseNode", "Windows.UI.Xaml.DependencyObject",
            "Syncfusion.UI.Xaml.RichTextBoxAdv.SectionAdvCollection", "Syncfusion.UI.Xaml.RichTextBoxAdv.NodeCollection",
            "System.Collections.ObjectModel.ObservableCollection`1<Syncfusion.UI.Xaml.RichTextBoxAdv.Node>",
            "System.Collections.ObjectModel.Collection`1<Syncfusion.UI.Xaml.RichTextBoxAdv.Node>", "Object",
        };

        /// <summary>
        /// Parallel to _typeNameTable, so both arrays must keep the same length and order.
        /// Inserting an entry shifts every later index, including the ones written into the method
        /// names below.
        /// </summary>
        readonly Type[] _typeTable =
        {
            typeof(BlankPage1), typeof(Windows.UI.Xaml.Controls.Page), typeof(Windows.UI.Xaml.Controls.UserControl),
            typeof(Xamarin.Forms.Platform.UWP.WindowsPage), typeof(Xamarin.Forms.Platform.UWP.WindowsBasePage), typeof(MainPage),
            typeof(CustomControls.SfRichTextBoxAdvExtension), typeof(SfRichTextBoxAdv), typeof(Windows.UI.Xaml.Controls.Control),
            typeof(DocumentAdv), typeof(CompositeNode), typeof(Node), typeof(BaseNode), typeof(Windows.UI.Xaml.DependencyObject),
            typeof(SectionAdvCollection), typeof(NodeCollection), typeof(ObservableCollection<Node>), typeof(Collection<Node>), typeof(object),
        };

        /// <summary>The description of a listed type, made once; null for a type the table does not list.</summary>
        public Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            // Array.IndexOf uses string equality, so the name must match exactly, including case
            // and namespace: "Matrix.UWP.MainPage" gives 5, while "MainPage" or "System.Object"
            // gives -1.
            int index = Array.IndexOf(_typeNameTable, typeName);
            // A miss returns null rather than throwing, so callers have to check the result.
            return index < 0 ? null : CreateXamlType(index);
        }

        /// <summary>
        /// Creates the type at that table index through its public parameterless constructor.
        /// Activator.CreateInstance throws if the type has no such constructor or cannot be
        /// instantiated.
        /// </summary>
        object Activate(int typeIndex) => Activator.CreateInstance(_typeTable[typeIndex]);
        /// <summary>
        /// Works only on an instance that implements the non-generic IList; anything else makes the
        /// cast throw InvalidCastException. For ObservableCollection&lt;Node&gt;, an item that is
        /// not a Node makes IList.Add throw ArgumentException.
        /// </summary>
        static void Add(object instance, object item) => ((IList)instance).Add(item);

        /// <summary>
        /// Each activator forwards the index in its name. For example, Activate_5_MainPage creates
        /// typeof(MainPage), the type at index 5.
        /// </summary>
        object Activate_0_BlankPage1() => Activate(0);
        object Activate_3_WindowsPage() => Activate(3);
        object Activate_5_MainPage() => Activate(5);
        object Activate_6_SfRichTextBoxAdvExtension() => Activate(6);
        object Activate_7_SfRichTextBoxAdv() => Activate(7);
        object Activate_9_DocumentAdv() => Activate(9);
        object Activate_16_ObservableCollection() => Activate(16);
        object Activate_17_Collection() => Activate(17);
        object Activate_87_Collection() => Activate(87);
        object Activate_121_SfRichTextBoxAdvExtensionControl() => Activate(121);
        object Activate_123_TreeViewNode() => Activate(123);
        object Activate_125_ItemViewConverter() => Activate(125);
        object Activate_126_ItemViewConverter() => Activate(126);
        object Activate_127_ItemViewConverter() => Activate(127);
        object Activate_128_SetterValueBindingHelper() => Activate(128);
        object Activate_133_ShellRenderer() => Activate(133);
        object Activate_134_NavigationView() => Activate(134);
        object Activate_150_ShellSectionRenderer() => Activate(150);

        /// <summary>
        /// Every collection adder forwards to Add, so each one accepts any IList, whatever type its
        /// name mentions.
        /// </summary>
        void VectorAdd_14_SectionAdvCollection(object instance, object item) => Add(instance, item);
        void VectorAdd_15_NodeCollection(object instance, object item) => Add(instance, item);
        void VectorAdd_16_ObservableCollection(object instance, object item) => Add(instance, item);
        void VectorAdd_17_Collection(object instance, object item) => Add(instance, item);
        void VectorAdd_86_ObservableCollection(object instance, object item) => Add(instance, item);
        void VectorAdd_87_Collection(object instance, object item) => Add(instance, item);
        void VectorAdd_124_IList(object instance, object item) => Add(instance, item);
        void VectorAdd_130_Collection(object instance, object item) => Add(instance, item);
        void VectorAdd_142_IList(object instance, object item) => Add(instance, item);
    }
}
