/*
 * A Syncfusion combo box that fills itself at construction with a fixed list of six language
 * entries. Each entry pairs a display name with an image path. The collection is then handed to
 * DataSource, which the combo box shows.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.ComboBox;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DLanguageList : SfComboBox
    {
        /// <summary>
        /// The setter is public, but assigning a new collection later does not update DataSource,
        /// which keeps the instance assigned in the constructor.
        /// </summary>
        public ObservableCollection<LanguageItem> LanguageItems { get; set; }

        public DLanguageList()
        {
            InitializeComponent();

            // Paths use backslash separators under an Images folder. Adding to or removing from
            // this same instance raises collection-change notifications.
            LanguageItems = new ObservableCollection<LanguageItem>
            {
                new LanguageItem()
                {
                    Name = "Italiano",
                    Image = "Images\\Italy.png"
                },
                new LanguageItem()
                {
                    Name = "English(US)",
                    Image = "Images\\Us.png"
                },
                new LanguageItem()
                {
                    Name = "Français",
                    Image = "Images\\France.png"
                },
                new LanguageItem()
                {
                    Name = "Deutsch",
                    Image = "Images\\Germany.png"
                },
                new LanguageItem()
                {
                    Name = "Español",
                    Image = "Images\\Spain.png"
                },
                new LanguageItem()
                {
                    Name = "中国",
                    Image = "Images\\China.png"
                },
            };

            DataSource = LanguageItems;
        }
    }

    /// <summary>
    /// Plain data holder for one entry. Its properties raise no change notifications, so edits to a
    /// shown item are not signalled.
    /// </summary>
    public class LanguageItem
    {
        public string Name { get; set; }
        public string Image { get; set; }
    }
}
