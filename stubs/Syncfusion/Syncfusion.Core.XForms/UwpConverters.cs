// Stand-in for the Syncfusion UWP list renderer's item converter, which the UWP head lists with the renderers: nothing to convert here.
namespace Syncfusion.ListView.XForms.UWP { public class ItemViewConverter { } }
