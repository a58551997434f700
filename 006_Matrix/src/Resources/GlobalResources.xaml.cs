/*
 * Builds the app's shared style resources once and publishes the instance that built them through
 * a static property. The constructor fills a base palette of named colors, then a set of numeric
 * sizes. It then adds theme keys for buttons, labels, bars and backgrounds that mostly reuse those
 * palette and size values. Next it loads the XAML-defined part, registers the user panel template,
 * and records itself in GlobalResourcesInstance. Once that property is set, later constructions
 * skip all of this work.
 */
#pragma warning disable 1591

namespace Matrix.Resources {
    
    
    public partial class GlobalResources : global::Xamarin.Forms.ResourceDictionary {
        /// <summary>
        /// Set only at the end of a constructor run that completed. While it is non-null, every new
        /// GlobalResources skips the whole setup and stays an empty dictionary, so consumers should
        /// read resources through this instance.
        /// </summary>
        public static GlobalResources GlobalResourcesInstance { get; set; }

        /// <summary>
        /// The null check is the only guard around setup. Keys must be unique within each local
        /// dictionary, because a collection initializer calls Dictionary.Add, which throws
        /// ArgumentException on a repeated key.
        /// </summary>
        public GlobalResources() {
            try {
                if (GlobalResourcesInstance is null) {
                    // Six-digit hex values are opaque RGB colors. Eight-digit values carry a
                    // leading alpha byte. In "bf1e90ff", for example, bf is 191, and 191 divided
                    // by 255 is about 0.75, which gives the semi-transparent variant of "1e90ff".
                    global::System.Collections.Generic.Dictionary<string, object> colorDictionary =
                        new global::System.Collections.Generic.Dictionary<string, object> {
                        {"Azure", global::Xamarin.Forms.Color.FromHex("b8d7eb")},
                        {"LightBlue", global::Xamarin.Forms.Color.FromHex("45abff")},
                        {"ElectricBlue", global::Xamarin.Forms.Color.FromHex("1e90ff")},
                        {"ElectricBlue75", global::Xamarin.Forms.Color.FromHex("bf1e90ff")},
                        {"Blue", global::Xamarin.Forms.Color.FromHex("176BBF")},
                        {"Navy", global::Xamarin.Forms.Color.FromHex("073042")},
                        {"DarkBlue", global::Xamarin.Forms.Color.FromHex("1b2e40")},
                        {"PaleGray", global::Xamarin.Forms.Color.FromHex("bcbcbc")},
                        {"LightGray", global::Xamarin.Forms.Color.FromHex("e0e0e0")},
                        {"DarkGray", global::Xamarin.Forms.Color.FromHex("252526")},
                        {"DeepGray", global::Xamarin.Forms.Color.FromHex("1e1e1e")},
                        {"GreenGray", global::Xamarin.Forms.Color.FromHex("73bc96")},
                        {"BlueGray", global::Xamarin.Forms.Color.FromHex("6e98ba")},
                        {"LightGreen", global::Xamarin.Forms.Color.FromHex("3ddc84")}
                    };
                    
                    // These values are boxed as double, so code that unboxes them from the
                    // resource dictionary must cast to double, not to float or int.
                    global::System.Collections.Generic.Dictionary<string, object> measurementDictionary =
                        new global::System.Collections.Generic.Dictionary<string, object> {
                        {"SmallCornerRadius", 3.0},
                        {"MediumCornerRadius", 6.0},
                        {"LargeCornerRadius", 9.0},
                        {"SmallBorderWidth", 1.0},
                        {"SmallFontSize", 12.0},
                        {"MediumFontSize", 16.0},
                        {"LargeFontSize", 20.0}
                    };
                    
                    // The raw palette keys go in first, so both the palette names and the theme
                    // names below can be looked up in the same dictionary.
                    foreach (var item in colorDictionary)
                        Add(item.Key, item.Value);

                    // Sizes are added under their own names as well, alongside the colors.
                    foreach (var item in measurementDictionary)
                        Add(item.Key, item.Value);

                    // Theme entries copy values out of the palette and size dictionaries at
                    // construction time; Color is a struct, so the copy is taken then. For
                    // example, ButtonFontSize receives the double 12.0 from SmallFontSize.
                    // ButtonCornerRadius and PopupCornerRadius are boxed as float (3.0f and 9.0f),
                    // unlike the double corner radii in the measurement set, so their consumers
                    // must unbox them as float.
                    global::System.Collections.Generic.Dictionary<string, object> themeDictionary =
                            new global::System.Collections.Generic.Dictionary<string, object>
                            {
                                {"ButtonFillingColor", colorDictionary["ElectricBlue"]},
                                {"ButtonFillingColor75", colorDictionary["ElectricBlue75"]},
                                {"ButtonMouseOverFillingColor", colorDictionary["ElectricBlue"]},
                                {"DisabledButtonFillingColor", global::Xamarin.Forms.Color.LightGray},
                                {"SecondaryButtonFillingColor", global::Xamarin.Forms.Color.White},
                                {"ButtonBorderColor", global::Xamarin.Forms.Color.Transparent},
                                {"ButtonMouseOverBorderColor", global::Xamarin.Forms.Color.White},
                                {"DisabledButtonBorderColor", global::Xamarin.Forms.Color.Transparent},
                                {"SecondaryButtonBorderColor", colorDictionary["DarkBlue"]},
                                {"ButtonCornerRadius", 3.0f},
                                {"ButtonBorderWidth", 2.0},
                                {"ButtonTextColor", global::Xamarin.Forms.Color.White},
                                {"ButtonFontSize", measurementDictionary["SmallFontSize"]},
                                {"LabelTextColor", colorDictionary["DarkBlue"]},
                                {"SecondaryLabelTextColor", global::Xamarin.Forms.Color.White},
                                {"BarColor", colorDictionary["Blue"]},
                                {"PageBackgroundColor", global::Xamarin.Forms.Color.White},
                                {"PageBackgroundColor75", global::Xamarin.Forms.Color.FromHex("bfffffff")},
                                {"FrontBackgroundColor", global::Xamarin.Forms.Color.White},
                                {"PanelBarColor", colorDictionary["Blue"]},
                                {"PopupCornerRadius", 9.0f},
                            };

                    // The theme keys come last among the code-added entries. Their names differ
                    // from the palette and size names, which keeps them from clashing when they
                    // share this one dictionary.
                    foreach (var item in themeDictionary)
                        Add(item.Key, item.Value);

                    global::System.Collections.Generic.Dictionary<string, object> darkThemeDictionary =
                        new global::System.Collections.Generic.Dictionary<string, object> {
                            {"ButtonFillingColor", global::Xamarin.Forms.Color.FromHex("3e3e42")},
                            {"ButtonMouseOverFillingColor", colorDictionary["LightBlue"]},
                            {"DisabledButtonFillingColor", global::Xamarin.Forms.Color.FromHex("114f8d")},
                            {"ButtonBorderColor", global::Xamarin.Forms.Color.FromHex("3e3e42")},
                            {"ButtonMouseOverBorderColor", global::Xamarin.Forms.Color.White},
                            {"DisabledButtonBorderColor", global::Xamarin.Forms.Color.Transparent},
                            {"ButtonBorderWidth", 2},
                            {"ButtonTextColor", global::Xamarin.Forms.Color.White},
                            {"BarColor", global::Xamarin.Forms.Color.FromHex("1e1e1e")},
                            {"PageBackgroundColor", global::Xamarin.Forms.Color.Black},
                            {"PageBackgroundColor75", global::Xamarin.Forms.Color.FromHex("bf000000")},
                            {"FrontBackgroundColor", global::Xamarin.Forms.Color.FromHex("1e1e1e")},
                            {"PopupBarColor", colorDictionary["ElectricBlue"] },
                        };

                    global::System.Collections.Generic.Dictionary<string, object> lightThemeDictionary =
                        new global::System.Collections.Generic.Dictionary<string, object> {
                            {"ButtonFillingColor", global::Xamarin.Forms.Color.FromHex("E2E2E2")},
                            {"ButtonMouseOverFillingColor", colorDictionary["ElectricBlue"]},
                            {"DisabledButtonFillingColor", global::Xamarin.Forms.Color.FromHex("114f8d")},
                            {"ButtonBorderColor", global::Xamarin.Forms.Color.FromHex("E2E2E2")},
                            {"ButtonMouseOverBorderColor", global::Xamarin.Forms.Color.White},
                            {"DisabledButtonBorderColor", global::Xamarin.Forms.Color.Transparent},
                            {"ButtonCornerRadius", 3.0f},
                            {"ButtonBorderWidth", 2.0},
                            {"ButtonTextColor", global::Xamarin.Forms.Color.Black},
                            {"ButtonFontSize", measurementDictionary["SmallFontSize"]},         
                            {"LabelTextColor", colorDictionary["DarkBlue"]},
                            {"SecondaryLabelTextColor", colorDictionary["DarkBlue"]},
                            {"BarColor", global::Xamarin.Forms.Color.FromHex("CED0D2")},
                            {"PageBackgroundColor", global::Xamarin.Forms.Color.White},
                            {"PageBackgroundColor75", global::Xamarin.Forms.Color.FromHex("bfffffff")},
                            {"FrontBackgroundColor", global::Xamarin.Forms.Color.White},
                            {"PanelBarColor", global::Xamarin.Forms.Color.FromHex("CED0D2")},
                            {"PopupCornerRadius", 9.0f},
                        };

                    // Loads the XAML-defined part of this partial class. It runs only after the
                    // palette, size and theme keys have been added from code.
                    InitializeComponent();
                    // The user panel that UserPanelTemplate builds: the grid editor's right menu.
                    Add("UserPanelTemplate", new global::Xamarin.Forms.DataTemplate(new UserPanelTemplate().LoadDataTemplate));
                    // Assigned as the last step. If anything above throws, the property stays
                    // null, and the next construction attempt runs the full setup again on a new
                    // object.
                    GlobalResourcesInstance = this;
                }
            }
            catch (global::System.Exception _) {
                throw;
            }
        }

    }
}
