namespace Matrix.UWP.Matrix_UWP_XamlTypeInfo
{
    /// <summary>
    /// XamlTypeInfoProvider
    /// </summary>
    internal partial class XamlTypeInfoProvider
    {
        private global::Windows.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Windows.UI.Xaml.Markup.IXamlType xamlType=null;
            string typeName= _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];
            switch (typeIndex)
            {
                case 0:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType0571913031;
                    xamlUserType0571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.Controls.Page"));
                    xamlUserType0571913031.Activator = Activate_0_BlankPage1;
                    xamlUserType0571913031.SetIsLocalType();
                    xamlType = xamlUserType0571913031;
                    break;

                case 1:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 2:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 3:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType3571913031;
                    xamlUserType3571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Xamarin.Forms.Platform.UWP.WindowsBasePage"));
                    xamlUserType3571913031.Activator = Activate_3_WindowsPage;
                    xamlType = xamlUserType3571913031;
                    break;

                case 4:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Windows.UI.Xaml.Controls.Page"));
                    break;

                case 5:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType5571913031;
                    xamlUserType5571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Xamarin.Forms.Platform.UWP.WindowsPage"));
                    xamlUserType5571913031.Activator = Activate_5_MainPage;
                    xamlUserType5571913031.SetIsLocalType();
                    xamlType = xamlUserType5571913031;
                    break;

                case 6:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType6571913031;
                    xamlUserType6571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.SfRichTextBoxAdv"));
                    xamlUserType6571913031.Activator = Activate_6_SfRichTextBoxAdvExtension;
                    xamlUserType6571913031.SetContentPropertyName("Syncfusion.UI.Xaml.RichTextBoxAdv.SfRichTextBoxAdv.Document");
                    xamlUserType6571913031.AddMemberName("Text");
                    xamlUserType6571913031.AddMemberName("VScrollValue");
                    xamlUserType6571913031.AddMemberName("HScrollValue");
                    xamlUserType6571913031.AddMemberName("VScrollMaxValue");
                    xamlUserType6571913031.AddMemberName("HScrollMaxvalue");
                    xamlUserType6571913031.AddMemberName("ReadableText");
                    xamlUserType6571913031.SetIsLocalType();
                    xamlType = xamlUserType6571913031;
                    break;

                case 7:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType7571913031;
                    xamlUserType7571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.Controls.Control"));
                    xamlUserType7571913031.Activator = Activate_7_SfRichTextBoxAdv;
                    xamlUserType7571913031.SetContentPropertyName("Syncfusion.UI.Xaml.RichTextBoxAdv.SfRichTextBoxAdv.Document");
                    xamlUserType7571913031.AddMemberName("Document");
                    xamlUserType7571913031.AddMemberName("LayoutType");
                    xamlUserType7571913031.AddMemberName("EnableRadialMenu");
                    xamlUserType7571913031.AddMemberName("LostFocusBehavior");
                    xamlUserType7571913031.AddMemberName("SuggestionSettings");
                    xamlUserType7571913031.AddMemberName("Selection");
                    xamlUserType7571913031.AddMemberName("VerticalScrollBar");
                    xamlUserType7571913031.AddMemberName("HorizontalScrollBar");
                    xamlUserType7571913031.AddMemberName("AcceptsTab");
                    xamlUserType7571913031.AddMemberName("UseCtrlClickToFollowHyperlink");
                    xamlUserType7571913031.AddMemberName("CaretBrush");
                    xamlUserType7571913031.AddMemberName("CaretWidth");
                    xamlUserType7571913031.AddMemberName("SelectionBrush");
                    xamlUserType7571913031.AddMemberName("BoldCommand");
                    xamlUserType7571913031.AddMemberName("ItalicCommand");
                    xamlUserType7571913031.AddMemberName("FontColorCommand");
                    xamlUserType7571913031.AddMemberName("FontFamilyCommand");
                    xamlUserType7571913031.AddMemberName("FontSizeCommand");
                    xamlUserType7571913031.AddMemberName("HighlightColorCommand");
                    xamlUserType7571913031.AddMemberName("BaselineAlignmentCommand");
                    xamlUserType7571913031.AddMemberName("StrikeThroughCommand");
                    xamlUserType7571913031.AddMemberName("UnderlineCommand");
                    xamlUserType7571913031.AddMemberName("TextAlignmentCommand");
                    xamlUserType7571913031.AddMemberName("AfterSpacingCommand");
                    xamlUserType7571913031.AddMemberName("BeforeSpacingCommand");
                    xamlUserType7571913031.AddMemberName("LineSpacingTypeCommand");
                    xamlUserType7571913031.AddMemberName("LineSpacingCommand");
                    xamlUserType7571913031.AddMemberName("LeftIndentCommand");
                    xamlUserType7571913031.AddMemberName("RightIndentCommand");
                    xamlUserType7571913031.AddMemberName("CopyCommand");
                    xamlUserType7571913031.AddMemberName("CutCommand");
                    xamlUserType7571913031.AddMemberName("PasteCommand");
                    xamlUserType7571913031.AddMemberName("PasteAsyncCommand");
                    xamlUserType7571913031.AddMemberName("UndoCommand");
                    xamlUserType7571913031.AddMemberName("RedoCommand");
                    xamlUserType7571913031.AddMemberName("OpenDocumentCommand");
                    xamlUserType7571913031.AddMemberName("PrintDocumentCommand");
                    xamlUserType7571913031.AddMemberName("NewDocumentCommand");
                    xamlUserType7571913031.AddMemberName("SaveDocumentCommand");
                    xamlUserType7571913031.AddMemberName("SaveAsDocumentCommand");
                    xamlUserType7571913031.AddMemberName("InsertBreakCommand");
                    xamlUserType7571913031.AddMemberName("InsertPictureCommand");
                    xamlUserType7571913031.AddMemberName("InsertTableCommand");
                    xamlUserType7571913031.AddMemberName("InsertHyperlinkCommand");
                    xamlUserType7571913031.AddMemberName("RemoveHyperlinkCommand");
                    xamlUserType7571913031.AddMemberName("CopyHyperlinkCommand");
                    xamlUserType7571913031.AddMemberName("ShowHyperlinkDialogCommand");
                    xamlUserType7571913031.AddMemberName("ShowOptionsPaneCommand");
                    xamlUserType7571913031.AddMemberName("ApplyStyleCommand");
                    xamlUserType7571913031.AddMemberName("ClearFormattingCommand");
                    xamlUserType7571913031.AddMemberName("LayoutTypeCommand");
                    xamlUserType7571913031.AddMemberName("SelectAllCommand");
                    xamlUserType7571913031.AddMemberName("PageFitCommand");
                    xamlUserType7571913031.AddMemberName("ShowCommentsCommand");
                    xamlUserType7571913031.AddMemberName("NewCommentCommand");
                    xamlUserType7571913031.AddMemberName("DeleteCommentCommand");
                    xamlUserType7571913031.AddMemberName("DeleteAllCommentsCommand");
                    xamlUserType7571913031.AddMemberName("PreviousCommentCommand");
                    xamlUserType7571913031.AddMemberName("NextCommentCommand");
                    xamlUserType7571913031.AddMemberName("CheckSpellingCommand");
                    xamlUserType7571913031.AddMemberName("ChangeSpellingCommand");
                    xamlUserType7571913031.AddMemberName("ChangeAllSpellingCommand");
                    xamlUserType7571913031.AddMemberName("AddToDictionaryCommand");
                    xamlUserType7571913031.AddMemberName("IgnoreAllSpellingErrorsCommand");
                    xamlUserType7571913031.AddMemberName("ShowSpellingPaneCommand");
                    xamlUserType7571913031.AddMemberName("DeleteCommand");
                    xamlUserType7571913031.AddMemberName("DocumentTitle");
                    xamlUserType7571913031.AddMemberName("TextWrapping");
                    xamlUserType7571913031.AddMemberName("FontNames");
                    xamlUserType7571913031.AddMemberName("CurrentPageNumber");
                    xamlUserType7571913031.AddMemberName("PageCount");
                    xamlUserType7571913031.AddMemberName("ZoomFactor");
                    xamlUserType7571913031.AddMemberName("IncreaseIndentCommand");
                    xamlUserType7571913031.AddMemberName("DecreaseIndentCommand");
                    xamlUserType7571913031.AddMemberName("InsertRowCommand");
                    xamlUserType7571913031.AddMemberName("InsertColumnCommand");
                    xamlUserType7571913031.AddMemberName("DeleteRowCommand");
                    xamlUserType7571913031.AddMemberName("DeleteColumnCommand");
                    xamlUserType7571913031.AddMemberName("DeleteTableCommand");
                    xamlUserType7571913031.AddMemberName("SelectCellCommand");
                    xamlUserType7571913031.AddMemberName("SelectRowCommand");
                    xamlUserType7571913031.AddMemberName("SelectColumnCommand");
                    xamlUserType7571913031.AddMemberName("SelectTableCommand");
                    xamlUserType7571913031.AddMemberName("MergeSelectedCellsCommand");
                    xamlUserType7571913031.AddMemberName("DefaultCellBottomMarginCommand");
                    xamlUserType7571913031.AddMemberName("DefaultCellTopMarginCommand");
                    xamlUserType7571913031.AddMemberName("DefaultCellRightMarginCommand");
                    xamlUserType7571913031.AddMemberName("DefaultCellLeftMarginCommand");
                    xamlUserType7571913031.AddMemberName("CellBottomMarginCommand");
                    xamlUserType7571913031.AddMemberName("CellTopMarginCommand");
                    xamlUserType7571913031.AddMemberName("CellRightMarginCommand");
                    xamlUserType7571913031.AddMemberName("CellLeftMarginCommand");
                    xamlUserType7571913031.AddMemberName("CellSpacingCommand");
                    xamlUserType7571913031.AddMemberName("CellVerticalAlignmentCommand");
                    xamlUserType7571913031.AddMemberName("CellContentAlignmentCommand");
                    xamlUserType7571913031.AddMemberName("AutoFitTableCommand");
                    xamlUserType7571913031.AddMemberName("TableAlignmentCommand");
                    xamlUserType7571913031.AddMemberName("TableLeftIndentCommand");
                    xamlUserType7571913031.AddMemberName("VerticalScrollBarVisibility");
                    xamlUserType7571913031.AddMemberName("HorizontalScrollBarVisibility");
                    xamlUserType7571913031.AddMemberName("IsReadOnly");
                    xamlUserType7571913031.AddMemberName("WordCount");
                    xamlUserType7571913031.AddMemberName("ParagraphCount");
                    xamlUserType7571913031.AddMemberName("IsTextPredictionEnabled");
                    xamlUserType7571913031.AddMemberName("IsZoomEnabled");
                    xamlUserType7571913031.AddMemberName("ScrollBarIndicatorMode");
                    xamlUserType7571913031.AddMemberName("EnableCopyIcon");
                    xamlUserType7571913031.AddMemberName("OverridesDocumentBackground");
                    xamlUserType7571913031.AddMemberName("SpellChecker");
                    xamlUserType7571913031.AddMemberName("GripperSize");
                    xamlUserType7571913031.AddMemberName("FontSizeScaleFactor");
                    xamlUserType7571913031.AddMemberName("IsVirtualizing");
                    xamlUserType7571913031.AddMemberName("LoadAsyncSettings");
                    xamlUserType7571913031.AddMemberName("HtmlImportExportSettings");
                    xamlUserType7571913031.AddMemberName("EditorSettings");
                    xamlUserType7571913031.AddMemberName("ExportSettings");
                    xamlType = xamlUserType7571913031;
                    break;

                case 8:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 9:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType9571913031;
                    xamlUserType9571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CompositeNode"));
                    xamlUserType9571913031.Activator = Activate_9_DocumentAdv;
                    xamlUserType9571913031.SetContentPropertyName("Syncfusion.UI.Xaml.RichTextBoxAdv.DocumentAdv.Sections");
                    xamlUserType9571913031.AddMemberName("Sections");
                    xamlType = xamlUserType9571913031;
                    break;

                case 10:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.Node"));
                    break;

                case 11:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType11571913031;
                    xamlUserType11571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.BaseNode"));
                    xamlUserType11571913031.AddMemberName("Owner");
                    xamlUserType11571913031.AddMemberName("NextNode");
                    xamlUserType11571913031.AddMemberName("PreviousNode");
                    xamlType = xamlUserType11571913031;
                    break;

                case 12:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    break;

                case 13:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 14:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType14571913031;
                    xamlUserType14571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.NodeCollection"));
                    xamlUserType14571913031.CollectionAdd = VectorAdd_14_SectionAdvCollection;
                    xamlUserType14571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType14571913031;
                    break;

                case 15:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType15571913031;
                    xamlUserType15571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Collections.ObjectModel.ObservableCollection`1<Syncfusion.UI.Xaml.RichTextBoxAdv.Node>"));
                    xamlUserType15571913031.CollectionAdd = VectorAdd_15_NodeCollection;
                    xamlType = xamlUserType15571913031;
                    break;

                case 16:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType16571913031;
                    xamlUserType16571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<Syncfusion.UI.Xaml.RichTextBoxAdv.Node>"));
                    xamlUserType16571913031.Activator = Activate_16_ObservableCollection;
                    xamlUserType16571913031.CollectionAdd = VectorAdd_16_ObservableCollection;
                    xamlType = xamlUserType16571913031;
                    break;

                case 17:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType17571913031;
                    xamlUserType17571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Object"));
                    xamlUserType17571913031.Activator = Activate_17_Collection;
                    xamlUserType17571913031.CollectionAdd = VectorAdd_17_Collection;
                    xamlType = xamlUserType17571913031;
                    break;

                case 18:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 19:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 20:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType20571913031;
                    xamlUserType20571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Enum"));
                    xamlUserType20571913031.AddEnumValue("Pages",global::Syncfusion.UI.Xaml.RichTextBoxAdv.LayoutType.Pages);
                    xamlUserType20571913031.AddEnumValue("Continuous",global::Syncfusion.UI.Xaml.RichTextBoxAdv.LayoutType.Continuous);
                    xamlUserType20571913031.AddEnumValue("Block",global::Syncfusion.UI.Xaml.RichTextBoxAdv.LayoutType.Block);
                    xamlType = xamlUserType20571913031;
                    break;

                case 21:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.ValueType"));
                    break;

                case 22:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    break;

                case 23:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 24:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType24571913031;
                    xamlUserType24571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Enum"));
                    xamlUserType24571913031.AddEnumValue("None",global::Syncfusion.UI.Xaml.RichTextBoxAdv.LostFocusBehavior.None);
                    xamlUserType24571913031.AddEnumValue("ShowSelection",global::Syncfusion.UI.Xaml.RichTextBoxAdv.LostFocusBehavior.ShowSelection);
                    xamlUserType24571913031.AddEnumValue("ShowCaret",global::Syncfusion.UI.Xaml.RichTextBoxAdv.LostFocusBehavior.ShowCaret);
                    xamlType = xamlUserType24571913031;
                    break;

                case 25:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 26:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType26571913031;
                    xamlUserType26571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    xamlUserType26571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType26571913031;
                    break;

                case 27:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType27571913031;
                    xamlUserType27571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    xamlUserType27571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType27571913031;
                    break;

                case 28:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 29:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 30:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType30571913031;
                    xamlUserType30571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType30571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType30571913031;
                    break;

                case 31:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    break;

                case 32:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType32571913031;
                    xamlUserType32571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType32571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType32571913031;
                    break;

                case 33:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType33571913031;
                    xamlUserType33571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType33571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType33571913031;
                    break;

                case 34:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType34571913031;
                    xamlUserType34571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType34571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType34571913031;
                    break;

                case 35:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType35571913031;
                    xamlUserType35571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType35571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType35571913031;
                    break;

                case 36:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType36571913031;
                    xamlUserType36571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType36571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType36571913031;
                    break;

                case 37:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType37571913031;
                    xamlUserType37571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType37571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType37571913031;
                    break;

                case 38:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType38571913031;
                    xamlUserType38571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType38571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType38571913031;
                    break;

                case 39:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType39571913031;
                    xamlUserType39571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType39571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType39571913031;
                    break;

                case 40:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType40571913031;
                    xamlUserType40571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType40571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType40571913031;
                    break;

                case 41:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType41571913031;
                    xamlUserType41571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType41571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType41571913031;
                    break;

                case 42:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType42571913031;
                    xamlUserType42571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType42571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType42571913031;
                    break;

                case 43:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType43571913031;
                    xamlUserType43571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType43571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType43571913031;
                    break;

                case 44:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType44571913031;
                    xamlUserType44571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType44571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType44571913031;
                    break;

                case 45:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType45571913031;
                    xamlUserType45571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType45571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType45571913031;
                    break;

                case 46:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType46571913031;
                    xamlUserType46571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType46571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType46571913031;
                    break;

                case 47:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType47571913031;
                    xamlUserType47571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType47571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType47571913031;
                    break;

                case 48:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType48571913031;
                    xamlUserType48571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType48571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType48571913031;
                    break;

                case 49:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType49571913031;
                    xamlUserType49571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType49571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType49571913031;
                    break;

                case 50:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType50571913031;
                    xamlUserType50571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.AsyncCommandBase"));
                    xamlUserType50571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType50571913031;
                    break;

                case 51:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    break;

                case 52:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType52571913031;
                    xamlUserType52571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType52571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType52571913031;
                    break;

                case 53:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType53571913031;
                    xamlUserType53571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType53571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType53571913031;
                    break;

                case 54:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType54571913031;
                    xamlUserType54571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType54571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType54571913031;
                    break;

                case 55:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType55571913031;
                    xamlUserType55571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType55571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType55571913031;
                    break;

                case 56:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType56571913031;
                    xamlUserType56571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType56571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType56571913031;
                    break;

                case 57:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType57571913031;
                    xamlUserType57571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType57571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType57571913031;
                    break;

                case 58:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType58571913031;
                    xamlUserType58571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType58571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType58571913031;
                    break;

                case 59:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType59571913031;
                    xamlUserType59571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType59571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType59571913031;
                    break;

                case 60:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType60571913031;
                    xamlUserType60571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType60571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType60571913031;
                    break;

                case 61:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType61571913031;
                    xamlUserType61571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType61571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType61571913031;
                    break;

                case 62:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType62571913031;
                    xamlUserType62571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType62571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType62571913031;
                    break;

                case 63:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType63571913031;
                    xamlUserType63571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType63571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType63571913031;
                    break;

                case 64:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType64571913031;
                    xamlUserType64571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType64571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType64571913031;
                    break;

                case 65:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType65571913031;
                    xamlUserType65571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType65571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType65571913031;
                    break;

                case 66:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType66571913031;
                    xamlUserType66571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType66571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType66571913031;
                    break;

                case 67:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType67571913031;
                    xamlUserType67571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType67571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType67571913031;
                    break;

                case 68:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType68571913031;
                    xamlUserType68571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType68571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType68571913031;
                    break;

                case 69:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType69571913031;
                    xamlUserType69571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType69571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType69571913031;
                    break;

                case 70:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType70571913031;
                    xamlUserType70571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType70571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType70571913031;
                    break;

                case 71:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType71571913031;
                    xamlUserType71571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType71571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType71571913031;
                    break;

                case 72:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType72571913031;
                    xamlUserType72571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType72571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType72571913031;
                    break;

                case 73:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType73571913031;
                    xamlUserType73571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType73571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType73571913031;
                    break;

                case 74:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType74571913031;
                    xamlUserType74571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType74571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType74571913031;
                    break;

                case 75:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType75571913031;
                    xamlUserType75571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType75571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType75571913031;
                    break;

                case 76:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType76571913031;
                    xamlUserType76571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType76571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType76571913031;
                    break;

                case 77:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType77571913031;
                    xamlUserType77571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType77571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType77571913031;
                    break;

                case 78:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType78571913031;
                    xamlUserType78571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType78571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType78571913031;
                    break;

                case 79:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType79571913031;
                    xamlUserType79571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType79571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType79571913031;
                    break;

                case 80:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType80571913031;
                    xamlUserType80571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType80571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType80571913031;
                    break;

                case 81:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType81571913031;
                    xamlUserType81571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType81571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType81571913031;
                    break;

                case 82:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType82571913031;
                    xamlUserType82571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType82571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType82571913031;
                    break;

                case 83:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType83571913031;
                    xamlUserType83571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType83571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType83571913031;
                    break;

                case 84:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType84571913031;
                    xamlUserType84571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,null);
                    xamlUserType84571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType84571913031;
                    break;

                case 85:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType85571913031;
                    xamlUserType85571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Enum"));
                    xamlUserType85571913031.AddEnumValue("Wrap",global::Syncfusion.UI.Xaml.RichTextBoxAdv.TextWrapping.Wrap);
                    xamlUserType85571913031.AddEnumValue("NoWrap",global::Syncfusion.UI.Xaml.RichTextBoxAdv.TextWrapping.NoWrap);
                    xamlType = xamlUserType85571913031;
                    break;

                case 86:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType86571913031;
                    xamlUserType86571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<String>"));
                    xamlUserType86571913031.CollectionAdd = VectorAdd_86_ObservableCollection;
                    xamlUserType86571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType86571913031;
                    break;

                case 87:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType87571913031;
                    xamlUserType87571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Object"));
                    xamlUserType87571913031.Activator = Activate_87_Collection;
                    xamlUserType87571913031.CollectionAdd = VectorAdd_87_Collection;
                    xamlType = xamlUserType87571913031;
                    break;

                case 88:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 89:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType89571913031;
                    xamlUserType89571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType89571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType89571913031;
                    break;

                case 90:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType90571913031;
                    xamlUserType90571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType90571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType90571913031;
                    break;

                case 91:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType91571913031;
                    xamlUserType91571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType91571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType91571913031;
                    break;

                case 92:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType92571913031;
                    xamlUserType92571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType92571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType92571913031;
                    break;

                case 93:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType93571913031;
                    xamlUserType93571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType93571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType93571913031;
                    break;

                case 94:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType94571913031;
                    xamlUserType94571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType94571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType94571913031;
                    break;

                case 95:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType95571913031;
                    xamlUserType95571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType95571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType95571913031;
                    break;

                case 96:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType96571913031;
                    xamlUserType96571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType96571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType96571913031;
                    break;

                case 97:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType97571913031;
                    xamlUserType97571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType97571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType97571913031;
                    break;

                case 98:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType98571913031;
                    xamlUserType98571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType98571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType98571913031;
                    break;

                case 99:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType99571913031;
                    xamlUserType99571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType99571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType99571913031;
                    break;

                case 100:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType100571913031;
                    xamlUserType100571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType100571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType100571913031;
                    break;

                case 101:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType101571913031;
                    xamlUserType101571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType101571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType101571913031;
                    break;

                case 102:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType102571913031;
                    xamlUserType102571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType102571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType102571913031;
                    break;

                case 103:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType103571913031;
                    xamlUserType103571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType103571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType103571913031;
                    break;

                case 104:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType104571913031;
                    xamlUserType104571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType104571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType104571913031;
                    break;

                case 105:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType105571913031;
                    xamlUserType105571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType105571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType105571913031;
                    break;

                case 106:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType106571913031;
                    xamlUserType106571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType106571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType106571913031;
                    break;

                case 107:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType107571913031;
                    xamlUserType107571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType107571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType107571913031;
                    break;

                case 108:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType108571913031;
                    xamlUserType108571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType108571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType108571913031;
                    break;

                case 109:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType109571913031;
                    xamlUserType109571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType109571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType109571913031;
                    break;

                case 110:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType110571913031;
                    xamlUserType110571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType110571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType110571913031;
                    break;

                case 111:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType111571913031;
                    xamlUserType111571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType111571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType111571913031;
                    break;

                case 112:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType112571913031;
                    xamlUserType112571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType112571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType112571913031;
                    break;

                case 113:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType113571913031;
                    xamlUserType113571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType113571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType113571913031;
                    break;

                case 114:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType114571913031;
                    xamlUserType114571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Syncfusion.UI.Xaml.RichTextBoxAdv.CommandBase"));
                    xamlUserType114571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType114571913031;
                    break;

                case 115:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 116:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType116571913031;
                    xamlUserType116571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    xamlUserType116571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType116571913031;
                    break;

                case 117:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType117571913031;
                    xamlUserType117571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    xamlUserType117571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType117571913031;
                    break;

                case 118:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType118571913031;
                    xamlUserType118571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    xamlUserType118571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType118571913031;
                    break;

                case 119:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType119571913031;
                    xamlUserType119571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    xamlUserType119571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType119571913031;
                    break;

                case 120:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType120571913031;
                    xamlUserType120571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    xamlUserType120571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType120571913031;
                    break;

                case 121:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType121571913031;
                    xamlUserType121571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    xamlUserType121571913031.Activator = Activate_121_SfRichTextBoxAdvExtensionControl;
                    xamlUserType121571913031.AddMemberName("Rtb");
                    xamlUserType121571913031.SetIsLocalType();
                    xamlType = xamlUserType121571913031;
                    break;

                case 122:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType122571913031;
                    xamlUserType122571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    xamlUserType122571913031.AddMemberName("Foreground");
                    xamlUserType122571913031.SetIsBindable();
                    xamlType = xamlUserType122571913031;
                    break;

                case 123:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType123571913031;
                    xamlUserType123571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    xamlUserType123571913031.Activator = Activate_123_TreeViewNode;
                    xamlUserType123571913031.AddMemberName("IsExpanded");
                    xamlUserType123571913031.AddMemberName("HasUnrealizedChildren");
                    xamlUserType123571913031.AddMemberName("Content");
                    xamlUserType123571913031.AddMemberName("Children");
                    xamlUserType123571913031.AddMemberName("Depth");
                    xamlUserType123571913031.AddMemberName("HasChildren");
                    xamlUserType123571913031.AddMemberName("Parent");
                    xamlUserType123571913031.SetIsBindable();
                    xamlType = xamlUserType123571913031;
                    break;

                case 124:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType124571913031;
                    xamlUserType124571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,null);
                    xamlUserType124571913031.CollectionAdd = VectorAdd_124_IList;
                    xamlUserType124571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType124571913031;
                    break;

                case 125:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType125571913031;
                    xamlUserType125571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Object"));
                    xamlUserType125571913031.Activator = Activate_125_ItemViewConverter;
                    xamlUserType125571913031.SetIsBindable();
                    xamlType = xamlUserType125571913031;
                    break;

                case 126:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType126571913031;
                    xamlUserType126571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Object"));
                    xamlUserType126571913031.Activator = Activate_126_ItemViewConverter;
                    xamlUserType126571913031.SetIsBindable();
                    xamlType = xamlUserType126571913031;
                    break;

                case 127:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType127571913031;
                    xamlUserType127571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Object"));
                    xamlUserType127571913031.Activator = Activate_127_ItemViewConverter;
                    xamlUserType127571913031.SetIsBindable();
                    xamlType = xamlUserType127571913031;
                    break;

                case 128:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType128571913031;
                    xamlUserType128571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Object"));
                    xamlUserType128571913031.Activator = Activate_128_SetterValueBindingHelper;
                    xamlUserType128571913031.AddMemberName("Type");
                    xamlUserType128571913031.AddMemberName("Property");
                    xamlUserType128571913031.AddMemberName("Binding");
                    xamlUserType128571913031.AddMemberName("Values");
                    xamlUserType128571913031.AddMemberName("PropertyBinding");
                    xamlUserType128571913031.SetIsBindable();
                    xamlType = xamlUserType128571913031;
                    break;

                case 129:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 130:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType130571913031;
                    xamlUserType130571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Object"));
                    xamlUserType130571913031.CollectionAdd = VectorAdd_130_Collection;
                    xamlUserType130571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType130571913031;
                    break;

                case 131:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 132:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 133:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType133571913031;
                    xamlUserType133571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView"));
                    xamlUserType133571913031.Activator = Activate_133_ShellRenderer;
                    xamlUserType133571913031.AddMemberName("FlyoutBackgroundColor");
                    xamlUserType133571913031.SetIsBindable();
                    xamlType = xamlUserType133571913031;
                    break;

                case 134:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType134571913031;
                    xamlUserType134571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.Controls.ContentControl"));
                    xamlUserType134571913031.Activator = Activate_134_NavigationView;
                    xamlUserType134571913031.AddMemberName("SelectedItem");
                    xamlUserType134571913031.AddMemberName("PaneToggleButtonStyle");
                    xamlUserType134571913031.AddMemberName("PaneFooter");
                    xamlUserType134571913031.AddMemberName("OpenPaneLength");
                    xamlUserType134571913031.AddMemberName("MenuItemsSource");
                    xamlUserType134571913031.AddMemberName("MenuItemContainerStyleSelector");
                    xamlUserType134571913031.AddMemberName("MenuItemContainerStyle");
                    xamlUserType134571913031.AddMemberName("IsTitleBarAutoPaddingEnabled");
                    xamlUserType134571913031.AddMemberName("IsSettingsVisible");
                    xamlUserType134571913031.AddMemberName("IsPaneToggleButtonVisible");
                    xamlUserType134571913031.AddMemberName("IsPaneOpen");
                    xamlUserType134571913031.AddMemberName("HeaderTemplate");
                    xamlUserType134571913031.AddMemberName("Header");
                    xamlUserType134571913031.AddMemberName("FooterMenuItemsSource");
                    xamlUserType134571913031.AddMemberName("MenuItemTemplateSelector");
                    xamlUserType134571913031.AddMemberName("ExpandedModeThresholdWidth");
                    xamlUserType134571913031.AddMemberName("MenuItemTemplate");
                    xamlUserType134571913031.AddMemberName("CompactPaneLength");
                    xamlUserType134571913031.AddMemberName("CompactModeThresholdWidth");
                    xamlUserType134571913031.AddMemberName("AutoSuggestBox");
                    xamlUserType134571913031.AddMemberName("AlwaysShowHeader");
                    xamlUserType134571913031.AddMemberName("MenuItems");
                    xamlUserType134571913031.AddMemberName("DisplayMode");
                    xamlUserType134571913031.AddMemberName("FooterMenuItems");
                    xamlUserType134571913031.AddMemberName("SettingsItem");
                    xamlUserType134571913031.AddMemberName("ShoulderNavigationEnabled");
                    xamlUserType134571913031.AddMemberName("SelectionFollowsFocus");
                    xamlUserType134571913031.AddMemberName("PaneTitle");
                    xamlUserType134571913031.AddMemberName("PaneHeader");
                    xamlUserType134571913031.AddMemberName("PaneDisplayMode");
                    xamlUserType134571913031.AddMemberName("PaneCustomContent");
                    xamlUserType134571913031.AddMemberName("OverflowLabelMode");
                    xamlUserType134571913031.AddMemberName("IsPaneVisible");
                    xamlUserType134571913031.AddMemberName("IsBackEnabled");
                    xamlUserType134571913031.AddMemberName("IsBackButtonVisible");
                    xamlUserType134571913031.AddMemberName("ContentOverlay");
                    xamlUserType134571913031.AddMemberName("TemplateSettings");
                    xamlType = xamlUserType134571913031;
                    break;

                case 135:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 136:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 137:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 138:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 139:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 140:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 141:
                    xamlType = new global::Windows.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;

                case 142:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType142571913031;
                    xamlUserType142571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,null);
                    xamlUserType142571913031.CollectionAdd = VectorAdd_142_IList;
                    xamlUserType142571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType142571913031;
                    break;

                case 143:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType143571913031;
                    xamlUserType143571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Enum"));
                    xamlUserType143571913031.AddEnumValue("Minimal",global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
                    xamlUserType143571913031.AddEnumValue("Compact",global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
                    xamlUserType143571913031.AddEnumValue("Expanded",global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                    xamlType = xamlUserType143571913031;
                    break;

                case 144:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType144571913031;
                    xamlUserType144571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Enum"));
                    xamlUserType144571913031.AddEnumValue("WhenSelectionFollowsFocus",global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
                    xamlUserType144571913031.AddEnumValue("Always",global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
                    xamlUserType144571913031.AddEnumValue("Never",global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                    xamlType = xamlUserType144571913031;
                    break;

                case 145:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType145571913031;
                    xamlUserType145571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Enum"));
                    xamlUserType145571913031.AddEnumValue("Disabled",global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
                    xamlUserType145571913031.AddEnumValue("Enabled",global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                    xamlType = xamlUserType145571913031;
                    break;

                case 146:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType146571913031;
                    xamlUserType146571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Enum"));
                    xamlUserType146571913031.AddEnumValue("Auto",global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
                    xamlUserType146571913031.AddEnumValue("Left",global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
                    xamlUserType146571913031.AddEnumValue("Top",global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
                    xamlUserType146571913031.AddEnumValue("LeftCompact",global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
                    xamlUserType146571913031.AddEnumValue("LeftMinimal",global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                    xamlType = xamlUserType146571913031;
                    break;

                case 147:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType147571913031;
                    xamlUserType147571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Enum"));
                    xamlUserType147571913031.AddEnumValue("MoreLabel",global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
                    xamlUserType147571913031.AddEnumValue("NoLabel",global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                    xamlType = xamlUserType147571913031;
                    break;

                case 148:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType148571913031;
                    xamlUserType148571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("System.Enum"));
                    xamlUserType148571913031.AddEnumValue("Collapsed",global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
                    xamlUserType148571913031.AddEnumValue("Visible",global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
                    xamlUserType148571913031.AddEnumValue("Auto",global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                    xamlType = xamlUserType148571913031;
                    break;

                case 149:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType149571913031;
                    xamlUserType149571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Windows.UI.Xaml.DependencyObject"));
                    xamlUserType149571913031.SetIsReturnTypeStub();
                    xamlType = xamlUserType149571913031;
                    break;

                case 150:
                    global::Windows.UI.Xaml.Markup.XamlUserType xamlUserType150571913031;
                    xamlUserType150571913031 = new global::Windows.UI.Xaml.Markup.XamlUserType(this,typeName,userType,GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView"));
                    xamlUserType150571913031.Activator = Activate_150_ShellSectionRenderer;
                    xamlUserType150571913031.SetIsBindable();
                    xamlType = xamlUserType150571913031;
                    break;
            }
            return xamlType;
        }
    }
}
