/*
 * XAML-defined resource dictionary; the migrator reads its "MigVersions" entry as the migration
 * list.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Enums;

namespace Matrix.Migrations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Versions : ResourceDictionary
    {
        public Versions()
        {
            InitializeComponent();
        }
    }
}
